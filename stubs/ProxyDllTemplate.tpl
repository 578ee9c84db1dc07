// Stand-in for the host CAD program's ProxyDllTemplate.tpl, which lies beside the host's executable.
// The subassembly fills in the three values and compiles this into its proxy library; each method
// only writes one line naming itself and those values.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		public void Draw()
		{
			Console.WriteLine("Draw %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
		}
		public void GetLogicalNames()
		{
			Console.WriteLine("GetLogicalNames %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
		}
		public void GetInputParameters()
		{
			Console.WriteLine("GetInputParameters %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
		}
		public void GetOutputParameters()
		{
			Console.WriteLine("GetOutputParameters %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
		}
	}
}
