// Stand-in for the outside EALABuild library, which no registry serves. It holds only the members
// that ModStudioUI and its build scripts call, written from those callers: the interfaces between
// the program and a build script, the step arguments, and the paths a build uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EALABuild
{
	public enum BuildType { MOD_BUILD }

	public enum StepType { EXECUTABLE_LAUNCH, COPY_FILES, COPY_FILE_LIST, DELETE_FILES, CREATE_DIRECTORY, WRITE_FILE }

	/// <summary>
	/// What a build script calls on the program: run a step, finish the build.
	/// </summary>
	public interface EALABuildGUI
	{
		void runBuildStep(int stepId, StepType typeOfStep, object args);
		void onBuildComplete();
		void resetBuildLog();
		void setColors(Color critical, Color error, Color warning);
	}

	/// <summary>
	/// What the program calls on the build script it compiled at start.
	/// </summary>
	public interface EALABuildScript
	{
		void initialize();
		List<GUIElementData> GetModBuildGUIData();
		void buildMod(string modName, Dictionary<string, object> options);
		void onStepSuccess(int stepId);
		void onStepFailure(int stepId);
	}

	/// <summary>
	/// One control of the option panel: its key in the options handed to buildMod, its text and
	/// its kind.
	/// </summary>
	public class GUIElementData
	{
		public static readonly Type CheckBoxType = typeof(CheckBox);
		public static readonly Type InputBoxType = typeof(TextBox);
		public static readonly Type LabelType = typeof(Label);

		public string DataKey;
		public string LabelString;
		public Type ControlType;

		public GUIElementData(string dataKey, string labelString, Type controlType)
		{
			this.DataKey = dataKey;
			this.LabelString = labelString;
			this.ControlType = controlType;
		}
	}

	public static class BuildHelper
	{
		public static bool EnableBenchmarking = false;
		private static EALABuildGUI buildGUI;

		/// <summary>
		/// Keeps the GUI for the build scripts and gives it the colours of the tagged log lines.
		/// </summary>
		public static void setBuildGUI(EALABuildGUI gui)
		{
			buildGUI = gui;
			gui.setColors(Color.DarkRed, Color.Red, Color.DarkOrange);
		}
		public static EALABuildGUI getBuildGUI()
		{
			return buildGUI;
		}
		public static void StartBuild(BuildType type, string modName)
		{
			buildGUI.resetBuildLog();
		}
		public static void setUserDataLeafName(string leafName)
		{
			StaticPaths.UserDataLeafName = leafName;
		}
	}

	public static class StaticPaths
	{
		public static string UserDataLeafName = "Mod User Data";

		public static string ModFolderPath
		{
			get { return Path.Combine(Environment.CurrentDirectory, "Mods"); }
		}
		/// <summary>
		/// The folder in My Documents that the game reads mods from, where builds install them.
		/// </summary>
		public static string UserDataPath
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), UserDataLeafName); }
		}
	}

	public class RunExecutableArguments
	{
		public string FileName;
		public string Arguments = "";
		public bool CreateWindow;
		public bool RedirectOutput;
	}

	public class CopyFileArguments
	{
		public string TargetFiles;
		public string DestinationPath;
		public string Filter = "";
		public bool Recursive;
		public bool Overwrite;
		public bool RaiseErrors;
	}

	public class CopyFileListArguments
	{
		public List<string> FileList = new List<string>();
		public string DestinationPath;
		public bool Overwrite;
		public bool RaiseErrors;
	}

	public class DeleteFileArguments
	{
		public string Path;
		public string Filter = "";
		public bool Recursive;
		public bool RaiseErrors;
	}

	public class CreateDirectoryArguments
	{
		public string Path;
	}

	public class WriteFileArguments
	{
		public string Path;
		public string Content;
	}
}
