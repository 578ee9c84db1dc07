/*
 * Runs the example host under Mono as a child process in a fresh temporary folder for each test,
 * then checks its exit code, its combined output and the proxy library it leaves there. The
 * constructor copies the built host, its config, the subassembly and the template into that
 * folder, and Dispose deletes the folder with everything in it. ChangeTemplate edits the template
 * and dates it past the proxy, so a test can steer whether the next run reuses, rebuilds or fails
 * to build the proxy.
 */
using System;
using Xunit;

namespace Subassembly.Tests
{
	// The static constructor runs once a process, so each run is the example under Mono in a
	// fresh folder that holds its built files and a template, as a user would start it.
	public class ProxyTests : IDisposable
	{
		const string Values = " IND_RailPlatformWithRetainingWall 6b535e86a4814011b1af98a81fe37a6c 13.3.854.0";
		const string ProxyName = "6b535e86a4814011b1af98a81fe37a6c_Proxy.dll";

		/// <summary>
		/// Climbs four folders up from the test binaries to the example's Debug net48 build, which
		/// must already exist before the tests run.
		/// </summary>
		static readonly string ExampleDir = System.IO.Path.Combine(AppContext.BaseDirectory, "../../../../example/bin/Debug/net48");

		readonly string _dir = System.IO.Directory.CreateTempSubdirectory("subassembly").FullName;

		public ProxyTests()
		{
			foreach (string file in new string[] { "Host.exe", "Host.exe.config", "Subassembly.dll", "ProxyDllTemplate.tpl" })
			{
				System.IO.File.Copy(System.IO.Path.Combine(ExampleDir, file), System.IO.Path.Combine(_dir, file));
			}
		}

		public void Dispose()
		{
			System.IO.Directory.Delete(_dir, true);
		}

		string Proxy => System.IO.Path.Combine(_dir, ProxyName);
		string Template => System.IO.Path.Combine(_dir, "ProxyDllTemplate.tpl");

		(int code, string output) Run()
		{
			System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("mono", "Host.exe")
			{
				WorkingDirectory = _dir,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start))
			{
				// Standard error is read in the background while standard output is drained, so
				// neither pipe can fill up and stall the child.
				System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				// Error text follows the output, so the exact match in the first test holds only
				// when nothing is written to standard error.
				return (process.ExitCode, output + error.Result);
			}
		}

		// Writes the template anew, a minute newer than the proxy library.
		void ChangeTemplate(string from, string to)
		{
			System.IO.File.WriteAllText(Template, System.IO.File.ReadAllText(Template).Replace(from, to));
			System.IO.File.SetLastWriteTime(Template, System.IO.File.GetLastWriteTime(Proxy).AddMinutes(1));
		}

		[Fact]
		public void FirstRunBuildsTheProxyAndForwardsTheFourCallsInOrder()
		{
			(int code, string output) = Run();

			Assert.Equal(0, code);
			Assert.Equal("GetLogicalNames" + Values + "\nGetInputParameters" + Values + "\nGetOutputParameters" + Values + "\nDraw" + Values + "\n", output);
			Assert.True(System.IO.File.Exists(Proxy));
		}

		[Fact]
		public void LaterRunsKeepTheProxyUntilTheTemplateIsNewerOrGone()
		{
			Run();
			byte[] built = System.IO.File.ReadAllBytes(Proxy);
			DateTime builtAt = System.IO.File.GetLastWriteTime(Proxy);

			(int code, string output) = Run();
			Assert.Equal(0, code);
			Assert.Equal(builtAt, System.IO.File.GetLastWriteTime(Proxy));
			Assert.Equal(built, System.IO.File.ReadAllBytes(Proxy));
			Assert.Contains("Draw" + Values, output);

			// The renamed text shows up in the output only if the proxy is rebuilt from the newer
			// template.
			ChangeTemplate("\"Draw ", "\"Drawn ");
			(code, output) = Run();
			Assert.Equal(0, code);
			Assert.Contains("Drawn" + Values, output);

			// Once the template is gone, the proxy built last is still used, so the renamed text
			// remains.
			System.IO.File.Delete(Template);
			(code, output) = Run();
			Assert.Equal(0, code);
			Assert.Contains("Drawn" + Values, output);
		}

		[Fact]
		public void ATemplateThatDoesNotCompileFailsTheRunAndLeavesNoProxy()
		{
			Run();
			ChangeTemplate("public class", "public clas");

			(int code, string output) = Run();

			Assert.NotEqual(0, code);
			Assert.Contains("Failed to compile assembly from source!", output);
			Assert.False(System.IO.File.Exists(Proxy));
		}
	}
}
