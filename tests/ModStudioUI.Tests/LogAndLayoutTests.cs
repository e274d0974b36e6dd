/*
 * Tests the window's log and layout controls with a build script that runs one tool step and then
 * reaches the window's private fields by reflection. The script works those controls as a user
 * would and prints what it sees to the console. The run needs xdotool to answer the modal save
 * dialog. The script builds twice and completes only after the second tool step.
 */
using System.IO;
using Xunit;

namespace ModStudioUI.Tests
{
	public class LogAndLayoutTests
	{
		/// <summary>
		/// After a tool step, the test's script works the window's own controls as a user would:
		/// double-clicks the Error Log entry, drags the splitter, saves and clears the Build Log,
		/// and builds again with the Build Mod button.
		/// </summary>
		private const string Script = @"using System;
using System.Collections.Generic;
using System.Reflection;
using EALABuild;
public class LogScript : EALABuildScript
{
	private object gui;
	private bool rebuilt;
	public void initialize() {}
	public List<GUIElementData> GetModBuildGUIData() { return new List<GUIElementData>(); }
	public void buildMod(string modName, Dictionary<string, object> options)
	{
		this.gui = BuildHelper.getBuildGUI();
		RunExecutableArguments tool = new RunExecutableArguments();
		tool.FileName = ""/bin/sh"";
		tool.Arguments = ""tool.sh"";
		tool.RedirectOutput = true;
		BuildHelper.getBuildGUI().runBuildStep(1, StepType.EXECUTABLE_LAUNCH, tool);
	}
	public void onStepSuccess(int stepId)
	{
		if (this.rebuilt)
		{
			BuildHelper.getBuildGUI().onBuildComplete();
			return;
		}
		this.rebuilt = true;
		object tabs = this.field(""outputTabs""), log = this.field(""rtbGUIOutput""), tree = this.field(""tvErrorView"");
		set(tabs, ""SelectedIndex"", 1);
		set(tree, ""SelectedNode"", ((System.Collections.IList)get(this.field(""tnError""), ""Nodes""))[0]);
		call(tree, ""OnDoubleClick"", EventArgs.Empty);
		string text = (string)get(log, ""Text"");
		Console.WriteLine(""Tab "" + get(tabs, ""SelectedIndex"") + "" at: "" + text.Substring((int)get(log, ""SelectionStart"")).Split('\r', '\n')[0]);
		object split = this.field(""splitContainer1""), options = this.field(""grpModBuildOptions"");
		set(split, ""SplitterDistance"", 100);
		int width = (int)get(options, ""Width"");
		Console.WriteLine(""Splitter at "" + get(split, ""SplitterDistance""));
		set(split, ""SplitterDistance"", 230);
		Console.WriteLine(""Options wider by "" + ((int)get(options, ""Width"") - width));
		// The save dialog is modal: xdotool answers it with Enter, which saves buildlog.txt.
		System.Diagnostics.Process.Start(""xdotool"", ""sleep 2 key Return"");
		call(this.field(""buttonSaveBuildLog""), ""PerformClick"");
		call(this.field(""clearBuildLog""), ""PerformClick"");
		Console.WriteLine(""Log length "" + ((string)get(log, ""Text"")).Length);
		call(this.field(""buttonBuildMod""), ""PerformClick"");
	}
	public void onStepFailure(int stepId) {}
	private object field(string name)
	{
		return this.gui.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.gui);
	}
	private static object get(object target, string property)
	{
		return target.GetType().GetProperty(property).GetValue(target, null);
	}
	private static void set(object target, string property, object value)
	{
		target.GetType().GetProperty(property).SetValue(target, value, null);
	}
	private static void call(object target, string method, params object[] args)
	{
		target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
	}
}
";

		[Fact]
		public void ErrorLogJumpsSplitterKeepsItsMinimumBuildLogSavesAndClearsAndBuildModBuildsAgain()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/a.txt", "a");
				// The tool prints one line tagged as an error between two plain lines, so the
				// Error Log has an entry for the script to double-click.
				run.Write("tool.sh", "echo plain\necho '[x] Error: bad'\necho after\n");
				run.Write("log.cs", Script);
				string output = run.Start("-script log.cs cmd,MyMod,MyMod,1.0");
				// The script picked tab 1 before the double-click. The entry is expected to switch
				// back to tab 0 with the Build Log caret on the error line.
				Assert.Contains("Tab 0 at: [x] Error: bad", output);
				// The script asks for 100, yet the splitter is expected to stop at its minimum of
				// 170.
				Assert.Contains("Splitter at 170", output);
				// Moving the splitter from 170 to 230 is expected to widen the options group by
				// the same 60.
				Assert.Contains("Options wider by 60", output);
				// The file is written by the save dialog that xdotool confirms, and it must hold
				// the first build's log, including the error line.
				string saved = File.ReadAllText(run.PathOf("buildlog.txt"));
				Assert.Contains("Building Mod MyMod", saved);
				Assert.Contains("[x] Error: bad", saved);
				// Clear Build Log empties the box before Build Mod is clicked.
				Assert.Contains("Log length 0", output);
				// Splitting on the heading gives one more piece than there are matches, so 2 means
				// the button started a second build.
				Assert.Equal(2, output.Split(new string[]{"Building Mod MyMod"}, System.StringSplitOptions.None).Length - 1);
				Assert.Contains("Build Completed", output);
			}
		}
	}
}
