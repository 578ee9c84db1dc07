using System;

namespace Subassembly
{
	/// <summary>
	/// Forwards calls to a class compiled at load time from a template; all state is static, so
	/// every instance shares one loaded object.
	/// </summary>
	internal class IND_RailPlatformWithRetainingWall
	{
	static object _subassemblyProxy;
	static System.Reflection.MethodInfo _DrawMethod;
	static System.Reflection.MethodInfo _GetLogicalNamesMethod;

	static System.Reflection.MethodInfo _GetInputParametersMethod;
	static System.Reflection.MethodInfo _GetOutputParametersMethod;
	
	/// <summary>
	/// Runs once per AppDomain. If the library exists but the template is missing, the existing
	/// library is loaded as it is.
	/// </summary>
	static IND_RailPlatformWithRetainingWall() 
	{
		_subassemblyProxy = null;
		_DrawMethod = null;
		_GetLogicalNamesMethod = null;

		_GetInputParametersMethod = null;
		_GetOutputParametersMethod = null;
		
		// The library sits beside this assembly, while the template is looked up beside the host
		// executable; the two folders can differ.
		string currentCodeBase = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
		string proxyDLLFilePath = System.IO.Path.Combine(currentCodeBase, "6b535e86a4814011b1af98a81fe37a6c_Proxy.dll");
		
		string dllTemplateFile = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
		dllTemplateFile = System.IO.Path.Combine(dllTemplateFile, "ProxyDllTemplate.tpl");
		
		bool update = false;
		if (!System.IO.File.Exists(proxyDLLFilePath))
		{
			update = true;
		}
		else if (System.IO.File.Exists(dllTemplateFile))
		{
			//If the proxy DLL is older than the template file, a new proxy DLL should be created
			
			DateTime proxyDLLLastUpdateTime = System.IO.File.GetLastWriteTime(proxyDLLFilePath);
			DateTime templateDLLLastUpdateTime = System.IO.File.GetLastWriteTime(dllTemplateFile);
			
			// Only a strictly older library is rebuilt; equal timestamps keep the existing file.
			if (proxyDLLLastUpdateTime < templateDLLLastUpdateTime)
			{
				update = true;
			}
		}
		else
		{
			//Proxy DLL exists but there is no template file, load the existing one.
		}
		
		if (update == true)
		{
			string proxyDLLTemplate = System.IO.File.ReadAllText(dllTemplateFile);
			
			string proxyDLLContent = proxyDLLTemplate.Replace("%SubassemblyClassName_Proxy%", "IND_RailPlatformWithRetainingWall");
			proxyDLLContent = proxyDLLContent.Replace("%XamlFileName_Proxy%", "6b535e86a4814011b1af98a81fe37a6c");
			proxyDLLContent = proxyDLLContent.Replace("%Version_Proxy%", "13.3.854.0");
			
			string systemWindowsFormRef = "System.Windows.Forms.dll";
			string microsoftCSharpRef = "Microsoft.CSharp.dll";
			string systemRef = "System.dll";
			
			string[] assembliesReferenced = { systemWindowsFormRef, microsoftCSharpRef, systemRef} ;

			//Generate the new assembly
			if (System.IO.File.Exists(proxyDLLFilePath))
			{
				// Deleted before compiling, so a failed compile leaves no library at all and the
				// next load rebuilds it.
				System.IO.File.Delete(proxyDLLFilePath);
			}
			
			// A compile error throws out of the static constructor, which makes this type unusable
			// for the rest of the AppDomain.
			CompileCodes(proxyDLLContent, assembliesReferenced, proxyDLLFilePath);
		}
		
		InitializeMethods(proxyDLLFilePath);
		
		
	}
	
	private static void InitializeMethods(string dllFile)
	{
		// Any failure here is thrown on with its cause, out of the static constructor.
		try
		{
			System.Reflection.Assembly dll = System.Reflection.Assembly.LoadFrom(dllFile);
			
			// Passing true throws if the type is absent.
			Type type = dll.GetType("Autodesk.SubassemblyComposer.CivilRuntime.IND_RailPlatformWithRetainingWall", true);

			_DrawMethod = type.GetMethod("Draw");
			_GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");

			_GetInputParametersMethod = type.GetMethod("GetInputParameters");
			_GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
			
			_subassemblyProxy = Activator.CreateInstance(type);
		}
		catch (System.Exception e)
		{
			throw new System.ApplicationException("Failed to load assembly " + dllFile + "!", e);
		}
	}
	
	private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
	{
		// The third argument, true, asks for debug information to be included with the output.
		System.CodeDom.Compiler.CompilerParameters cpar = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);

		cpar.GenerateExecutable = false;
		using (Microsoft.CSharp.CSharpCodeProvider codeProvider = new Microsoft.CSharp.CSharpCodeProvider())
		{
			
			System.CodeDom.Compiler.CompilerResults result = codeProvider.CompileAssemblyFromSource(cpar, sourceCodes);
			
			//Compile failed. Throw exception to tell the caller.
			if (result.Errors.HasErrors)
			{
				throw new System.ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(result.Errors)));
			}
		}
	}

	public void Draw()
	{
		_DrawMethod.Invoke(_subassemblyProxy, null); 
	}
	public void GetLogicalNames()
	{
		_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null); 
	}
	public void GetOutputParameters()
	{
		_GetOutputParametersMethod.Invoke(_subassemblyProxy, null); 
	}
	public void GetInputParameters()
	{
		_GetInputParametersMethod.Invoke(_subassemblyProxy, null); 
	}
	}
}
