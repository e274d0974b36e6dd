/*
 * Checks how a start from the command line goes: a build of a known project, refusals for a
 * missing command or an unknown project, and how script compile errors and warnings are handled.
 */
using System.IO;
using Xunit;

namespace ModStudioUI.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartBuildsTheProjectNamedOnTheCommandLine()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/a.txt", "a");
				// With no steps, the script completes the build at once.
				run.WriteStepScript();
				string output = run.Start("-script steps.cs cmd,MyMod,MyMod,1.0");
				Assert.Contains("Building Mod MyMod", output);
				Assert.Contains("Build Completed", output);
				Assert.Equal(0, run.ExitCode);
			}
		}

		[Fact]
		public void StartRefusesAMissingCommandOrAnUnknownProject()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.WriteStepScript();
				Assert.Contains("Argument miss", run.Start("-script steps.cs"));
				Assert.NotEqual(0, run.ExitCode);
				// Nothing is written under Mods/Nope, and no build is expected to begin.
				Assert.Contains("Project Nope not found.", run.Start("-script steps.cs cmd,Nope,Nope,1.0"));
				Assert.DoesNotContain("Building Mod", run.Output);
			}
		}

		[Fact]
		public void BuildScriptCompileErrorsAreShownInTheLogAndAWarningDoesNotStopIt()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/a.txt", "a");
				// undefinedArguments names nothing, so the script fails to compile. The output is
				// expected to show the error naming it, and no build runs.
				run.WriteStepScript("StepType.WRITE_FILE, undefinedArguments");
				string output = run.Start("-script steps.cs cmd,MyMod,MyMod,1.0");
				Assert.Contains("undefinedArguments", output);
				Assert.DoesNotContain("Build Completed", output);

				// A warning alone does not stop the script from loading.
				run.WriteStepScript();
				run.Write("steps.cs", "#warning unchecked\n" + File.ReadAllText(run.PathOf("steps.cs")));
				output = run.Start("-script steps.cs cmd,MyMod,MyMod,1.0");
				Assert.Contains("Build Completed", output);
			}
		}
	}
}
