using System;
using System.Collections.Generic;
using System.IO;
using EALABuild;

namespace IxleVel
{
	/// <summary>
	/// The plain mod build that ships with the program: cleans the built mod, copies the mod's
	/// files, writes its skudef and installs it into the user data folder. Only the ticked steps
	/// run, in that order, one at a time.
	/// </summary>
	public class DefaultBuildScript : EALABuildScript
	{
		private static int STEP_COUNT = 4;
		private static string BUILT_MODS_FOLDER = "BuiltMods";

		private string modName;
		private Dictionary<string, object> options;

		public void initialize()
		{
			BuildHelper.EnableBenchmarking = true;
		}
		public List<GUIElementData> GetModBuildGUIData()
		{
			List<GUIElementData> data = new List<GUIElementData>();
			data.Add(new GUIElementData("step1", "Clean built mod", GUIElementData.CheckBoxType));
			data.Add(new GUIElementData("step2", "Copy mod files", GUIElementData.CheckBoxType));
			data.Add(new GUIElementData("step3", "Write skudef", GUIElementData.CheckBoxType));
			data.Add(new GUIElementData("step4", "Install mod", GUIElementData.CheckBoxType));
			data.Add(new GUIElementData("modversionlabel", "Mod version", GUIElementData.LabelType));
			data.Add(new GUIElementData("modversion", "1.0", GUIElementData.InputBoxType));
			data.Add(new GUIElementData("skudefnamelabel", "Skudef name", GUIElementData.LabelType));
			data.Add(new GUIElementData("skudefname", "", GUIElementData.InputBoxType));
			return data;
		}
		public void buildMod(string modName, Dictionary<string, object> options)
		{
			this.modName = modName;
			this.options = options;
			this.runNextStep(0);
		}
		public void onStepSuccess(int stepId)
		{
			this.runNextStep(stepId);
		}
		public void onStepFailure(int stepId)
		{
			// The build stops here: no further step runs and the window stays open on the log.
		}
		/// <summary>
		/// Runs the first ticked step after lastStepId, or completes the build when none is left.
		/// </summary>
		private void runNextStep(int lastStepId)
		{
			for (int stepId = lastStepId + 1; stepId <= STEP_COUNT; ++stepId)
			{
				if ((bool)this.options["step" + stepId])
				{
					this.runStep(stepId);
					return;
				}
			}
			BuildHelper.getBuildGUI().onBuildComplete();
		}
		private void runStep(int stepId)
		{
			EALABuildGUI gui = BuildHelper.getBuildGUI();
			string builtMod = Path.Combine(Path.Combine(Environment.CurrentDirectory, BUILT_MODS_FOLDER), this.modName);
			switch (stepId)
			{
			case 1:
				// A first build has nothing to clean, so a missing folder does not fail the step.
				DeleteFileArguments clean = new DeleteFileArguments();
				clean.Path = builtMod;
				clean.Recursive = true;
				clean.RaiseErrors = false;
				gui.runBuildStep(stepId, StepType.DELETE_FILES, clean);
				break;
			case 2:
				gui.runBuildStep(stepId, StepType.COPY_FILES, this.copyTree(Path.Combine(StaticPaths.ModFolderPath, this.modName), builtMod));
				break;
			case 3:
				string version = (string)this.options["modversion"];
				WriteFileArguments skudef = new WriteFileArguments();
				skudef.Path = Path.Combine(builtMod, (string)this.options["skudefname"] + "_" + version + ".skudef");
				skudef.Content = "mod " + this.modName + "\nversion " + version + "\n";
				gui.runBuildStep(stepId, StepType.WRITE_FILE, skudef);
				break;
			case 4:
				string installed = Path.Combine(Path.Combine(StaticPaths.UserDataPath, "Mods"), this.modName);
				gui.runBuildStep(stepId, StepType.COPY_FILES, this.copyTree(builtMod, installed));
				break;
			}
		}
		private CopyFileArguments copyTree(string source, string destination)
		{
			CopyFileArguments copy = new CopyFileArguments();
			copy.TargetFiles = source;
			copy.DestinationPath = destination;
			copy.Recursive = true;
			copy.Overwrite = true;
			copy.RaiseErrors = true;
			return copy;
		}
	}
}
