using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// One program at a time: a test that answers a dialog with a key press needs its window to have
// the focus.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModStudioUI.Tests
{
	/// <summary>
	/// A temporary working folder holding the program, EALABuild.dll, the default build script and
	/// a Mods folder, where the real ModStudioUI.exe is started under mono the way the README
	/// starts it.
	/// </summary>
	public class ModStudioRun : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "modstudio-" + Guid.NewGuid().ToString("N"));
		public string Output;
		public int ExitCode;

		public ModStudioRun()
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			Directory.CreateDirectory(Path.Combine(this.Dir, "Mods"));
			foreach (string name in new string[]{"ModStudioUI.exe", "EALABuild.dll", "defaultscript.cs"})
			{
				File.Copy(Path.Combine(bin, name), Path.Combine(this.Dir, name));
			}
		}
		public string PathOf(string relative)
		{
			return Path.Combine(this.Dir, relative);
		}
		public void Write(string relative, string content)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(this.PathOf(relative)));
			File.WriteAllText(this.PathOf(relative), content);
		}
		/// <summary>
		/// Runs the program to its end (at most a minute) with HOME and Mono's registry in the working
		/// folder, and keeps its console output and exit code.
		/// </summary>
		public string Start(string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "ModStudioUI.exe " + arguments);
			info.WorkingDirectory = this.Dir;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["HOME"] = this.PathOf("home");
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = this.PathOf("registry");
			using (Process process = Process.Start(info))
			{
				Task<string> output = process.StandardOutput.ReadToEndAsync();
				Task<string> error = process.StandardError.ReadToEndAsync();
				if (!process.WaitForExit(60000))
				{
					process.Kill();
				}
				process.WaitForExit();
				this.ExitCode = process.ExitCode;
				this.Output = output.Result + error.Result;
			}
			return this.Output;
		}
		/// <summary>
		/// Writes the test's build script: it runs the given steps ("StepType.X, arguments") one
		/// after another with ids from 1, prints each outcome and completes the build after the
		/// last step or at the first failure.
		/// </summary>
		public void WriteStepScript(params string[] steps)
		{
			StringBuilder cases = new StringBuilder();
			for (int i = 0; i < steps.Length; ++i)
			{
				cases.AppendFormat("case {0}: gui.runBuildStep({0}, {1}); break;\n", i + 1, steps[i]);
			}
			this.Write("steps.cs", StepScriptTemplate.Replace("CASES", cases.ToString()));
		}
		private const string StepScriptTemplate = @"using System;
using System.Collections.Generic;
using EALABuild;
public class StepScript : EALABuildScript
{
	private int next;
	public void initialize() {}
	public List<GUIElementData> GetModBuildGUIData() { return new List<GUIElementData>(); }
	public void buildMod(string modName, Dictionary<string, object> options) { this.runNext(); }
	public void onStepSuccess(int stepId) { Console.WriteLine(""Step "" + stepId + "" succeeded""); this.runNext(); }
	public void onStepFailure(int stepId) { Console.WriteLine(""Step "" + stepId + "" failed""); BuildHelper.getBuildGUI().onBuildComplete(); }
	private void runNext()
	{
		EALABuildGUI gui = BuildHelper.getBuildGUI();
		switch (++this.next) {
		CASES
		default: gui.onBuildComplete(); break;
		}
	}
}
";
		public void Dispose()
		{
			Directory.Delete(this.Dir, true);
		}
	}
}
