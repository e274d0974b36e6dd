using System.Text;
using Xunit;

namespace ModStudioUI.Tests
{
	public class RunExecutableTests
	{
		/// <summary>
		/// Runs the test's shell script with its output redirected.
		/// </summary>
		private static string runTool(string tool)
		{
			return "StepType.EXECUTABLE_LAUNCH, new RunExecutableArguments(){FileName=\"/bin/sh\", Arguments=\"" + tool + "\", RedirectOutput=true}";
		}

		[Fact]
		public void ToolOutputReachesTheLogWholeAndInOrder()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/a.txt", "a");
				// Far more on standard error than a pipe holds: the tool ends only if it is read.
				run.Write("tool.sh", "yes noise | head -n 50000 >&2\ni=1; while [ $i -le 40 ]; do echo line$i; i=$((i+1)); done\necho 'Warning: slow'\necho '[x] Error: bad'\n");
				run.WriteStepScript(runTool("tool.sh"));
				string output = run.Start("-script steps.cs cmd,MyMod,MyMod,1.0");
				StringBuilder expected = new StringBuilder();
				for (int i = 1; i <= 40; ++i)
				{
					expected.Append("line" + i + "\n");
				}
				Assert.Contains(expected.ToString(), output.Replace("\r", ""));
				Assert.Contains("Warning: slow", output);
				Assert.Contains("[x] Error: bad", output);
				Assert.Contains("Step 1 succeeded", output);
				Assert.Contains("Build Completed", output);
			}
		}

		[Fact]
		public void CriticalLineOrMissingExecutableFailsTheStep()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/a.txt", "a");
				// The tool waits first, so the reader thread is reading when the tool ends.
				run.Write("tool.sh", "sleep 0.5\necho 'Critical: broken'\necho after\n");
				run.WriteStepScript(runTool("tool.sh"));
				string output = run.Start("-script steps.cs cmd,MyMod,MyMod,1.0");
				Assert.Contains("Critical: broken", output);
				Assert.Contains("Step 1 failed", output);
				Assert.DoesNotContain("Step 1 succeeded", output);

				run.WriteStepScript("StepType.EXECUTABLE_LAUNCH, new RunExecutableArguments(){FileName=\"no-such-tool\"}");
				output = run.Start("-script steps.cs cmd,MyMod,MyMod,1.0");
				Assert.Contains("Failed to find executable: no-such-tool", output);
				Assert.Contains("Step 1 failed", output);
			}
		}
	}
}
