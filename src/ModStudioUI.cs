/*
 * Runs a mod build from the command line in a Windows Forms window, with a C# build script that it
 * compiles at load time. The constructor reads the project, mod name, version and option keys from
 * a "cmd," argument. Form1_Load then compiles the script, restores saved option values when the
 * script's SHA-1 still matches, builds one control per element the script describes and lists the
 * mod folders. OnShown picks the project, sets the options and starts the build. Each step arrives
 * through runBuildStep and reports back to the script with onStepSuccess or onStepFailure and the
 * current step id, either at once or, for launched tools, from the Exited handler after a
 * background thread has read their output into the log. Closing the form writes the option values
 * back to disk.
 */
using EALABuild;
using Microsoft.CSharp;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Cryptography;                 // For SHA1

namespace IxleVel
{
	public class ModStudioUI : System.Windows.Forms.Form, EALABuildGUI
	{
		/// <summary>
		/// Image list indexes; they match the order in which Form1_Load adds the Error, Exclamation
		/// and Information icons.
		/// </summary>
		private static int CRITICAL_IMAGE_INDEX = 0;
		private static int ERROR_IMAGE_INDEX = 1;
		private static int WARNING_IMAGE_INDEX = 2;
		/// <summary>
		/// Most plain-text lines that one pass of readProcessOutput gathers before it flushes them
		/// to the log.
		/// </summary>
		private static int MAX_READ_LINES = 15;	
		/// <summary>
		/// Milliseconds the reader thread sleeps between passes while the tool runs.
		/// </summary>
		private static int PROCESS_SLEEP_DELAY = 125;
		/// <summary>
		/// The splitter handler moves the splitter back to this width when the left panel gets
		/// narrower.
		/// </summary>
		private static int MIN_LEFT_WIDTH = 170;
		/// <summary>
		/// The only mode value for which the int overload of buttonBuildMod_Click starts a build;
		/// start_config passes it.
		/// </summary>
		private static int OVERRIDE = 0;
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.GroupBox grpModBuild;
		private System.Windows.Forms.FlowLayoutPanel flwModOptions;
		private System.Windows.Forms.ComboBox cmbMods;
		private System.Windows.Forms.GroupBox grpModBuildOptions;
		private System.Windows.Forms.Button buttonBuildMod;
		private System.Windows.Forms.SaveFileDialog saveBuildLog;
		private System.Windows.Forms.TabControl outputTabs;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.RichTextBox rtbGUIOutput;
		private System.Windows.Forms.Button buttonSaveBuildLog;
		private System.Windows.Forms.Button clearBuildLog;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TreeView tvErrorView;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.WebBrowser brwsrDocumentation;
		
		/// <summary>
		/// Set by loadBuildScript to an instance of the compiled script's type; it also receives
		/// every step outcome.
		/// </summary>
		private EALABuildScript buildScriptInstance;
		/// <summary>
		/// Element descriptions from the script. Their order sets the order of the generated
		/// controls and of the option values.
		/// </summary>
		private List<GUIElementData> inputModGUIData;
		/// <summary>
		/// Root nodes of the error tree, created in Form1_Load. Each log line that is marked
		/// Critical, Error or Warning becomes a child of one of them.
		/// </summary>
		private TreeNode tnCritical;
		private TreeNode tnError;
		private TreeNode tnWarning;
		private TableLayoutPanel modGUIPanel;
		/// <summary>
		/// The tool started by the latest EXECUTABLE_LAUNCH step. The object also serves as the
		/// lock that launchExecutable and executableExited share.
		/// </summary>
		private Process currentRunningProcess;
		private System.Threading.Thread currentProcessOutputReader;
		/// <summary>
		/// Polled by the reader thread's loop. It is set and cleared only while the process lock is
		/// held.
		/// </summary>
		private bool processRunning;
		private bool redirectOutput;
		/// <summary>
		/// Cleared at the start of each step. It is set by onStepFailure and by any Critical output
		/// line. The copy and delete loops test it to stop early, and the Exited handler tests it
		/// to pick the outcome.
		/// </summary>
		private bool stepFailed;
		/// <summary>
		/// Splitter distance at the last resize, used as the base for the width change in the
		/// splitter handler.
		/// </summary>
		private int leftPanelWidth;
		private Color criticalColor;
		private Color errorColor;
		private Color warningColor;
		/// <summary>
		/// Tick counts from DateTime.UtcNow, taken only when benchmarking is on.
		/// </summary>
		private long BuildTimeStart;
		private long StepTimeStart;
		/// <summary>
		/// Taken from the current delete or copy step. When false, file errors are only logged and
		/// the step can still succeed.
		/// </summary>
		private bool raiseDeleteErrors;
		private bool raiseCopyError;
		private string projectName;
		private string modName;
		private string modVersion;
		
		/// <summary>
		/// Path of the script to compile and hash. Saved option values go to this path plus
		/// guiserializationextension, for example "defaultscript.cs.guidata".
		/// </summary>
		private string buildscript = "defaultscript.cs";
		private string guiserializationextension = ".guidata";
		/// <summary>
		/// Maps each non-label element's DataKey to its control; labels get no entry.
		/// </summary>
		private Dictionary<string, System.Windows.Forms.Control> generatedModGUIData = new Dictionary<string, System.Windows.Forms.Control>();
		private int currentStepId  = -1;
		/// <summary>
		/// Whether a copy may replace an existing destination, taken from the current copy step.
		/// </summary>
		private bool overwrite = true;
		
		/// <summary>
		/// Option keys built from the fourth and later cmd fields with "step" in front.
		/// start_config checks each checkbox's DataKey against them.
		/// </summary>
		private List<string> options = new List<string>();
		/// <summary>
		/// Example: the argument "cmd,Proj,MyMod,1.0,A,,B" sets projectName "Proj", modName
		/// "MyMod", modVersion "1.0" and options ["stepA","stepB"].
		/// </summary>
		public ModStudioUI(string[] args)
		{
			bool valid = false;
			for (int i = 0 ; i < args.Length ; i++) {
				string param = args[i];
				// The flag matches in any letter case and needs a following argument. Advancing i
				// keeps the path from being read as a parameter itself.
				if (param.Equals("-script", StringComparison.CurrentCultureIgnoreCase) && i + 1 < args.Length) {
					buildscript = args[++i];
				}
				if (param.StartsWith("cmd,")) {
					string[] vals = param.Substring(4).Split (',');
					// j counts fields. The first three fields fill the project, name and version,
					// and each "continue" skips the option code below.
					for(int j = 0 ; j < vals.Length; ++j) {
						string val = vals[j];
						switch(j){
						case 0:
							projectName = val;
							continue;
						case 1:
							modName = val;
							continue;
						case 2:
							modVersion = val;
							continue;
						}
						// Empty fields, such as the one between two adjacent commas, add no
						// option.
						if(!val.Equals("")){
							options.Add("step" + val);
						}
					}
					valid = true;
				}
			}
			// At least one "cmd," argument is required; without one the form is never built.
			if(!valid){
				throw new InvalidOperationException("Argument miss");
			}
			
			InitializeComponent();
		}
		
		/// <summary>
		/// Runs after Form1_Load has filled cmbMods with the mod folder names. projectName must
		/// equal one of them exactly, or an exception is thrown.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			bool done = false;
			foreach (object item in cmbMods.Items){
				if(item.Equals(projectName)){
					done = true;
					start_config (projectName, modName, modVersion);
				}
			}
			if(!done){
				throw new InvalidOperationException("Project " + projectName + " not found.");
			}
		}
		
		/// <summary>
		/// Each checkbox is ticked exactly when its key is in options, so the command line replaces
		/// any checkbox state restored from disk. Only the text boxes keyed "modversion" and
		/// "skudefname" are filled; the others keep their text.
		/// </summary>
		private void start_config(string project, string name, string version)
		{
			cmbMods.SelectedItem = project;
			foreach(KeyValuePair<string, Control> kp in generatedModGUIData){
				if(kp.Value.GetType() == typeof(CheckBox)){
					CheckBox checkBox = (CheckBox)kp.Value;
					checkBox.Checked = options.Contains(kp.Key);
				}else if(kp.Value.GetType() == typeof(TextBox)){
					TextBox textBox = (TextBox)kp.Value;
					switch(kp.Key){
					case "modversion":
						textBox.Text = version;
						break;
					case "skudefname":
						textBox.Text = name;
						break;
					}
				}
			}
			this.buttonBuildMod_Click(OVERRIDE);
		}
		
		/// <summary>
		/// Only newline characters are trimmed, at both ends. Text that is empty after trimming is
		/// not printed.
		/// </summary>
		private void printToConsole(string text)
		{
			text = text.Trim("\n".ToCharArray());
			if(text.Equals("")){
				return;
			}
			Console.WriteLine(text);
		}
		/// <summary>
		/// True for the lines that processInputLine sends to the error tree. The readers use it to
		/// flush the plain text gathered so far first, so the log keeps the tool's line order.
		/// </summary>
		public bool breakOnInputLine(string line)
		{
			return (line.Contains("Critical:") || line.Contains("Error:") || line.Contains("Warning:"));
		}
		
		/// <summary>
		/// Does nothing when no mod is selected. Otherwise it gathers the option values, notifies
		/// BuildHelper and hands the mod name and values to the script's buildMod.
		/// </summary>
		private void buttonBuildMod_Click(object sender, EventArgs e)
		{
			if(this.cmbMods.SelectedIndex != -1)
			{
				onBuildStart();
				Dictionary<string, object> GUIResult = generateGUIResult(inputModGUIData, this.generatedModGUIData);
				BuildHelper.StartBuild(BuildType.MOD_BUILD, (string)this.cmbMods.SelectedItem);
				displayGUILine("Building Mod " + (string)this.cmbMods.SelectedItem);
				this.buildScriptInstance.buildMod((string)this.cmbMods.SelectedItem, GUIResult);
			}
		}
		/// <summary>
		/// Same as the click handler, but it only runs when mode equals OVERRIDE.
		/// </summary>
		private void buttonBuildMod_Click(int mode)
		{
			if(mode != OVERRIDE)
				return;
			if(this.cmbMods.SelectedIndex != -1)
			{
				onBuildStart();
				Dictionary<string, object> GUIResult = generateGUIResult(inputModGUIData, this.generatedModGUIData);
				BuildHelper.StartBuild(BuildType.MOD_BUILD, (string)this.cmbMods.SelectedItem);
				displayGUILine("Building Mod " + (string)this.cmbMods.SelectedItem);
				this.buildScriptInstance.buildMod((string)this.cmbMods.SelectedItem, GUIResult);
			}
		}
		/// <summary>
		/// The current directory is restored after the dialog, because the relative destinations in
		/// the recursive copies are resolved against Environment.CurrentDirectory.
		/// </summary>
		private void buttonSaveBuildLog_Click(object sender, EventArgs e)
		{
			string oldDir = Directory.GetCurrentDirectory();
			try
			{
				if (this.saveBuildLog.ShowDialog().Equals(DialogResult.OK))
				{
					File.WriteAllText(this.saveBuildLog.FileName, this.rtbGUIOutput.Text);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Uncaught exception: " + ex.Message);
			}
			Directory.SetCurrentDirectory(oldDir);
		}
		private void clearBuildLog_Click(object sender, EventArgs e)
		{
			this.rtbGUIOutput.Clear();
		}
		/// <summary>
		/// dest is a full file path, not a folder. Missing sources, existing files that may not be
		/// replaced and IO exceptions all go through copyFilesErrorImpl.
		/// </summary>
		private void copyFileImpl(string file, string dest)
		{
			displayDebugLine("Copy file: " + file + " to: " + dest);
			
			if(File.Exists(file)){
				if(!File.Exists(dest) || this.overwrite){
					try{
						string folder = Path.GetDirectoryName(dest);
						if (!Directory.Exists(folder)){
							Directory.CreateDirectory(folder);
							displayLine("Directory created: " + folder);
						}
						File.Copy(file, dest, overwrite);
						displayLine("File copied: " + file + " to " + dest);
					}catch(Exception ex){
						copyFilesErrorImpl(ex.Message);
						return;
					}
				}else{
					copyFilesErrorImpl("Destination file exists and cannot be overwritten" + dest);
				}
			}else{
				copyFilesErrorImpl("No file found: " + file);
			}
		}
		/// <summary>
		/// Copies the files in list order and stops at the first one that fails the step. Success
		/// is reported only if no failure was raised.
		/// </summary>
		private void copyFileListImpl(CopyFileListArguments args)
		{
			this.overwrite = args.Overwrite;
			this.raiseCopyError = args.RaiseErrors;
			foreach (string file in args.FileList)
			{
				copyFileImpl(file, args.DestinationPath);
				if(this.stepFailed){
					return;
				}
			}
			if (!stepFailed)
				onStepSuccess();
		}
		/// <summary>
		/// Logs the message. The step fails only when the current copy step asked for errors to be
		/// raised.
		/// </summary>
		private void copyFilesErrorImpl(string message)
		{
			displayLine(message);
			if (raiseCopyError)
				onStepFailure();
		}
		/// <summary>
		/// pattern is a Directory.GetFiles search pattern such as "*.xml". Only the top level of
		/// path is searched. copyFileImpl creates dest when it is missing.
		/// </summary>
		private void copyFilesFilteredImpl(string path, string pattern, string dest)
		{
			displayDebugLine("CopyFilesFiltered( " + path + " , " + pattern + " , " + dest + " )");
			if (Directory.Exists(path)) {
				try {
					string[] files = Directory.GetFiles(path, pattern);
					foreach (string file in files) { //Copy the files
						string destFile = Path.Combine(dest, Path.GetFileName(file));
						copyFileImpl(file, destFile);
						if(this.stepFailed)
							return;
					}
				}
				catch(Exception e) {
					copyFilesErrorImpl (e.Message);
				}
			}
			else {
				copyFilesErrorImpl ("Invalid directory specified:" + path);
			}
		}
		/// <summary>
		/// Picks one of four modes from Recursive and Filter. An empty Filter means no filter, and
		/// without Recursive, TargetFiles is treated as a single file.
		/// </summary>
		private void copyFilesImpl(CopyFileArguments args)
		{
			this.raiseCopyError = args.RaiseErrors;
			this.overwrite = args.Overwrite;
			
			if (args.Recursive && args.Filter != string.Empty)
			{
				copyFilesRecursiveFilteredImpl(args.TargetFiles, args.Filter, args.DestinationPath);
			}
			else if (args.Recursive)
			{
				copyFilesRecursiveImpl(args.TargetFiles, args.DestinationPath);
			}
			else if (args.Filter != string.Empty)
			{
				copyFilesFilteredImpl(args.TargetFiles, args.Filter, args.DestinationPath);
			}
			else
			{
				copyFileImpl(args.TargetFiles, args.DestinationPath);
			}

			if (!stepFailed)
				onStepSuccess();
		}
		/// <summary>
		/// Depth first, with each level's subfolders before its own files. Example: path "A"
		/// holding "A/x/1.xml", pattern "*.xml" and dest "D" creates D/x, copies to D/x/1.xml, then
		/// copies A's own matches into D. Folders are created even if nothing in them matches.
		/// </summary>
		private void copyFilesRecursiveFilteredImpl(string path, string pattern, string dest)
		{
			displayDebugLine("CopyFilesRecursiveFiltered( " + path + " , " + pattern + " , " + dest + " )");
			if (Directory.Exists(path)) {
				try {
					string[] folders = Directory.GetDirectories(path);
					foreach (string folder in folders) { //Copy the sub folders
						// The folder name is the last path segment after the final directory
						// separator.
						string folderName = folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1);
						if(!Path.IsPathRooted(dest))
							dest = Path.Combine(Environment.CurrentDirectory, dest);
						string destFolder = Path.Combine(dest, folderName);
						if (!Directory.Exists(destFolder))
						{
							Directory.CreateDirectory(destFolder);
							displayLine("Created folder: " + destFolder);
						}
						copyFilesRecursiveFilteredImpl(folder, pattern, destFolder);
						if(this.stepFailed){
							return;
						}
					}
					
					string[] files = Directory.GetFiles(path, pattern);
					foreach (string file in files) { //Copy the files
						string destFile = Path.Combine(dest, Path.GetFileName(file));
						copyFileImpl(file, destFile);
						if(this.stepFailed){
							return;
						}
					}
				}
				catch(Exception e) {
					copyFilesErrorImpl (e.Message);
				}
			}
			else {
				copyFilesErrorImpl ("Invalid directory specified:" + path);
			}
		}
		/// <summary>
		/// Like the filtered version, but it copies every file at every depth.
		/// </summary>
		private void copyFilesRecursiveImpl(string path, string dest)
		{
			displayDebugLine ("CopyFilesRecursive( " + path + " , " + dest + " )");
			if (Directory.Exists(path)) {
				try {
					string[] folders = Directory.GetDirectories(path);
					foreach (string folder in folders) { //Copy the subfolders
						string folderName = folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1);
						if(!Path.IsPathRooted(dest))
							dest = Path.Combine(Environment.CurrentDirectory, dest);
						string destFolder = Path.Combine(dest, folderName);
						if (!Directory.Exists(destFolder))
						{
							Directory.CreateDirectory(destFolder);
							displayLine("Created folder: " + destFolder);
						}
						copyFilesRecursiveImpl(folder, destFolder);
						if(this.stepFailed){
							return;
						}
					}
					string[] files = Directory.GetFiles(path);
					foreach (string file in files) { //Copy the files
						string destFile = Path.Combine(dest, Path.GetFileName(file));
						copyFileImpl(file, destFile);
						if(this.stepFailed){
							return;
						}
					}
				}
				catch(Exception e) {
					copyFilesErrorImpl (e.Message);
				}
			}
			else {
				copyFilesErrorImpl("Invalid directory specified:" + path);
			}
		}
		/// <summary>
		/// Success is reported when the folder is created or already exists.
		/// </summary>
		public void createDirectoryImpl(CreateDirectoryArguments args)
		{
			try{
				if(!Directory.Exists(args.Path)){
						Directory.CreateDirectory(args.Path);
				}
				onStepSuccess();
			}catch(Exception ex){
				// Any exception here fails the step; no raise flag applies.
				displayLine(ex.Message);
				onStepFailure();
			}
		}
		/// <summary>
		/// A missing target counts as an error, subject to raiseDeleteErrors. A successful delete
		/// writes no log line.
		/// </summary>
		private void deleteFileImpl(string target)
		{
			displayDebugLine("Delete file: " + target);
			if (File.Exists(target)) {
				try {
					File.Delete(target);
				} catch(Exception e) {
					deleteFilesErrorImpl (e.Message);
					return;
				}
			} else {
				deleteFilesErrorImpl ("File: " + target + "doesn't exist or is a directory");
			}
		}
		private void deleteFilesErrorImpl(string message)
		{
			displayLine(message);
			if (this.raiseDeleteErrors)
				onStepFailure();
		}
		/// <summary>
		/// Only the top level of target is searched. Each file is deleted in its own try, so with
		/// errors not raised one locked file does not stop the rest.
		/// </summary>
		private void deleteFilesFilteredImpl(string target, string filter)
		{
			displayDebugLine ("Delete files filtered: " + target + "," + filter);
			if (Directory.Exists(target)) {
				//Delete files
				try {
					string[] subfiles = Directory.GetFiles(target, filter);
					foreach (string file in subfiles) {
						// Stops once a raised error has failed the step.
						if(this.stepFailed){
							break;
						}
						try {
							File.Delete(file);
							displayLine("Deleted File: " + file);
						} catch(Exception e) {
							deleteFilesErrorImpl (e.Message);
						}
					}
				} catch(Exception e) {
					deleteFilesErrorImpl (e.Message);
					return;
				}
			} else {
				deleteFilesErrorImpl ("Invalid folder: " + target);
			}
		}
		/// <summary>
		/// Picks one of four modes, as copyFilesImpl does. Recursive without a filter removes the
		/// whole folder, target included.
		/// </summary>
		private void deleteFilesImpl(DeleteFileArguments args)
		{
			this.raiseDeleteErrors = args.RaiseErrors;
			if (args.Recursive && args.Filter != string.Empty)
			{
				deleteFilesRecursiveFilteredImpl(args.Path, args.Filter);
			}
			else if (args.Recursive)
			{
				deleteFilesRecursiveImpl(args.Path);
			}
			else if (args.Filter != string.Empty)
			{
				deleteFilesFilteredImpl(args.Path, args.Filter);
			}
			else
			{
				deleteFileImpl(args.Path);
			}
			if (!stepFailed)
				onStepSuccess();
		}
		/// <summary>
		/// Removes matching files at every depth and keeps the folders. The loop stops as soon as a
		/// raised error fails the step.
		/// </summary>
		private void deleteFilesRecursiveFilteredImpl(string target, string filter)
		{
			displayDebugLine("Delete files recursive filtered: " + target + "," + filter);
			if (Directory.Exists(target)) {
				try {
					deleteFilesFilteredImpl(target, filter);
					if(!stepFailed){
						string[] subfolders = Directory.GetDirectories (target);
						foreach (string folder in subfolders) { 
							deleteFilesFilteredImpl (folder, filter);
							if(this.stepFailed){
								break;
							}
							deleteFilesRecursiveFilteredImpl(folder, filter);
							if(this.stepFailed){
								break;
							}
						}
					}
				} catch(Exception e) {
					deleteFilesErrorImpl (e.Message);
					return;
				}
			} else {
				deleteFilesErrorImpl("Invalid directory specified:" + target);
			}
		}
		/// <summary>
		/// Directory.Delete with recursive set removes target and everything under it.
		/// </summary>
		private void deleteFilesRecursiveImpl(string target)
		{
			displayDebugLine("Delete folder: " + target);
			if (Directory.Exists(target)) {
				try {
					Directory.Delete (target, true);
				} catch(Exception e) {
					deleteFilesErrorImpl (e.Message);
				}
			} else {
				deleteFilesErrorImpl("Invalid directory specified:" + target);
			}
		}
		public void displayDebugLine(string text)
		{
			
		}
		/// <summary>
		/// Writes the text in green and sets the colour back to black, so later appends are not
		/// green. The text is also printed to the console.
		/// </summary>
		public void displayGUILine(string text)
		{
			this.rtbGUIOutput.SelectionColor = Color.Green;
			this.rtbGUIOutput.AppendText(text + "\n");
			this.rtbGUIOutput.ScrollToCaret();
			this.rtbGUIOutput.SelectionColor = Color.Black;
			this.printToConsole (text);
		}
		/// <summary>
		/// Uses whatever selection colour the last writer left set.
		/// </summary>
		public void displayLine(string text)
		{
			this.rtbGUIOutput.AppendText(text + "\n");
			this.rtbGUIOutput.ScrollToCaret();
			this.printToConsole (text);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Process.Exited is raised on a thread-pool thread. For that reason all log writes and
		/// step callbacks here go through Invoke to the UI thread.
		/// </summary>
		private void executableExited(object sender, EventArgs e)
		{
			// Clearing processRunning stops the reader thread after its current pass. The
			// remaining output is then read here. The lock is held by launchExecutable until it
			// has started the process and the reader.
			lock (this.currentRunningProcess) {
				processRunning = false;
			}
			if (redirectOutput) {
				// The reader's last pass ends first, so a "Critical:" line it reads is counted
				// before the outcome is reported.
				this.currentProcessOutputReader.Join();
				string input;
				// Gathers plain text between marked lines, as readProcessOutput does.
				string line = "";
				while((input = this.currentRunningProcess.StandardOutput.ReadLine()) != null){
					// Flushes the gathered text before the marked line is handled, so the text
					// appears first in the log.
					if(breakOnInputLine(input)){
						Invoke(new WriteDataDelegate(writeDataDump), new object[]{line});
						line = "";
					}
					line += processInputLine(input);
				}
				Invoke(new WriteDataDelegate(writeDataDump), new object[]{line});
			}
			// The exit code plays no part. The step fails only if a Critical line was seen, or if
			// something else set stepFailed during the step.
			if(this.stepFailed){
				Invoke(new FormInvokeDelegate(onStepFailure));
			}else{
				Invoke(new FormInvokeDelegate(onStepSuccess));
			}
		}
		
		/// <summary>
		/// Used with Control.Invoke to run log writes and step callbacks on the UI thread.
		/// </summary>
		private delegate void FormInvokeDelegate();
		private delegate void WriteDataDelegate(string data);
		
		/// <summary>
		/// The file layout is the hash length, the SHA-1 bytes of the script (20 for SHA-1), the
		/// entry count, then for each entry its key, a flag (true means a bool value follows, false
		/// means a string follows) and the value. Form1_Load reads the same layout. Errors are
		/// shown in a message box, and the form closes anyway.
		/// </summary>
		private void Form1_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			try
			{
				if (this.buildScriptInstance != null)
				{
					Dictionary<string, object> GUIResult = generateGUIResult(this.inputModGUIData, this.generatedModGUIData);
					string serializeName = this.buildscript + guiserializationextension;
					if (File.Exists(serializeName))
					{
						File.Delete(serializeName);
					}
					SHA1             sha  = new SHA1CryptoServiceProvider();
					FileStream       file = new FileStream(this.buildscript, FileMode.Open, FileAccess.Read);
					Byte[]           hash = sha.ComputeHash(file);
					file.Close();
					FileStream           stream    = new FileStream(serializeName, FileMode.Create);
					BinaryWriter         writer    = new BinaryWriter(stream);
					writer.Write(hash.Length);
					writer.Write(hash);
					writer.Write(GUIResult.Count);
					foreach(KeyValuePair<string, object> kp in GUIResult)
					{
						writer.Write(kp.Key);
						if(kp.Value is bool)
						{
							writer.Write(true);
							writer.Write((bool)kp.Value);
						}
						else
						{
							writer.Write(false);
							// Text box values and any other non-bool values are stored as strings.
							writer.Write(Convert.ToString(kp.Value));
						}
					}
					writer.Close();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		/// <summary>
		/// The steps run in groups, each in its own try, so a failure is written to the build log
		/// and the later groups still run. Order: register with BuildHelper, compile the script,
		/// read saved values, initialize the script, build the error tree, read the registry, list
		/// the mods, build the option panel.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			Dictionary<string, object> storedGUIData = null;
			try{
				try{
					EALABuild.BuildHelper.setBuildGUI(this);
					loadBuildScript();
				//Try and read serialised data
					string serializeName = buildscript + guiserializationextension;
					if (File.Exists(serializeName))
					{
						SHA1             sha  = new SHA1CryptoServiceProvider();
						FileStream       file = new FileStream(this.buildscript, FileMode.Open, FileAccess.Read);
						Byte[]           hash = sha.ComputeHash(file);
						file.Close();
						// A damaged file that makes a read throw is closed all the same.
						using (FileStream stream = new FileStream(serializeName, FileMode.Open))
						{
							BinaryReader         reader    = new BinaryReader(stream);
							int                  hashLength = reader.ReadInt32();
							// If the script has changed since the values were saved, the hashes
							// differ and storedGUIData stays null, so the controls start with
							// their defaults.
							bool same = hashLength == hash.Length;
							if(same)
							{
								Byte[] otherHash = reader.ReadBytes(hashLength);
								same = otherHash.Length == hash.Length;
								for(int i = 0 ; i < otherHash.Length ; ++i) 
								{
									if(otherHash[i] != hash[i])
									{
										same = false;
										break;
									}
								}
								if(same)
								{
									storedGUIData = new Dictionary<string, object>();
									// Entries are read in the order Form1_FormClosing wrote them.
									int count = reader.ReadInt32();
									for(int i = 0 ; i < count ; ++i)
									{
										string key = reader.ReadString();
										if(reader.ReadBoolean())
										{
											storedGUIData[key] = reader.ReadBoolean();
										}
										else
										{
											storedGUIData[key] = reader.ReadString();
										}
									}
								}
							}
						}
					}
					// Called after saved values are read and before GetModBuildGUIData is asked
					// for the elements.
					this.buildScriptInstance.initialize();
				}catch(Exception ex){
					this.rtbGUIOutput.AppendText(ex.Message);
				}
				try{
					// Icons are added in the order that matches CRITICAL_IMAGE_INDEX,
					// ERROR_IMAGE_INDEX and WARNING_IMAGE_INDEX.
					ImageList il = new ImageList();
					Icon icon = new Icon(SystemIcons.Error, new Size(32, 32));
					il.Images.Add(icon.ToBitmap());
					icon = new Icon(SystemIcons.Exclamation, new Size(32, 32));
					il.Images.Add(icon.ToBitmap());
					icon = new Icon(SystemIcons.Information, new Size(32, 32));
					il.Images.Add(icon.ToBitmap());
					
					this.tvErrorView.ImageList = il;
					
					this.tnCritical = new TreeNode();
					this.tnCritical.Text = "Critical Errors";
					this.tnCritical.ImageIndex = CRITICAL_IMAGE_INDEX;
					this.tnCritical.SelectedImageIndex = CRITICAL_IMAGE_INDEX;
					this.tvErrorView.Nodes.Add(this.tnCritical);
					
					this.tnError = new TreeNode();
					this.tnError.Text = "Errors";
					this.tnError.ImageIndex = ERROR_IMAGE_INDEX;
					this.tnError.SelectedImageIndex = ERROR_IMAGE_INDEX;
					this.tvErrorView.Nodes.Add(this.tnError);
					
					this.tnWarning = new TreeNode();
					this.tnWarning.Text = "Warnings";
					this.tnWarning.ImageIndex = WARNING_IMAGE_INDEX;
					this.tnWarning.SelectedImageIndex = WARNING_IMAGE_INDEX;
					this.tvErrorView.Nodes.Add(this.tnWarning);
					
					// Sets the base width that splitContainer1_SplitterMoved measures changes
					// from.
					this.leftPanelWidth = this.splitContainer1.Panel1.Width;
				}catch(Exception ex){
					this.rtbGUIOutput.AppendText(ex.Message);
				}

				//Initialsie user recordings
				try{
					loadUserDataLeafName();
					loadModNames();
				}catch(Exception ex){
					this.rtbGUIOutput.AppendText(ex.Message);
				}
				
				// The form height is only changed when the panel build added to this starting
				// value.
				int formHeight = 50;
				//Initialise mod build panel
				try{
					this.inputModGUIData = this.buildScriptInstance.GetModBuildGUIData();
					this.modGUIPanel = new TableLayoutPanel();
					this.modGUIPanel.ColumnCount = 1;
					this.modGUIPanel.Width = grpModBuildOptions.Width - 10;
					this.modGUIPanel.Left = 5;
					this.modGUIPanel.Top = 15;
					this.generatedModGUIData = generateGUIElements(this.modGUIPanel, this.inputModGUIData, storedGUIData);
					// Starts at 15, the panel's Top, and adds each control's height plus its
					// vertical margins. For example, three controls 17 px tall with 3 px margins
					// give 15 + 3 × 23 = 84.
					int totalPanelHeight = 15;
					foreach(Control cntrl in this.modGUIPanel.Controls)
					{
						totalPanelHeight += cntrl.Height + cntrl.Margin.Vertical;
					}
					this.modGUIPanel.Height = totalPanelHeight;
					// The group holds the panel, so it also needs the panel's margins and top
					// offset.
					this.grpModBuildOptions.Height = totalPanelHeight + this.modGUIPanel.Margin.Vertical + this.modGUIPanel.Top;
					// The flow panel holds the mod combo box, the options group and the build
					// button, plus 20 px.
					this.flwModOptions.Height = this.grpModBuildOptions.Height + this.buttonBuildMod.Height + this.cmbMods.Height + 20;
					this.grpModBuildOptions.Controls.Add(this.modGUIPanel);
					formHeight += this.grpModBuild.Height;
				}catch(Exception ex){
					this.rtbGUIOutput.AppendText(ex.Message);
				}
				
				this.brwsrDocumentation.AllowNavigation = true;
				this.brwsrDocumentation.AllowWebBrowserDrop = false;
				// The documentation page is loaded from a folder under the current directory.
				this.brwsrDocumentation.Navigate("file://" + Environment.CurrentDirectory + "/Documentation/index.htm");
				
				if(formHeight > 50){
					this.Height = formHeight;
				}
			}catch(Exception ex){
				MessageBox.Show("Uncaught Exception: " + ex.Message);
			}
		}
		/// <summary>
		/// The label string becomes the control's text, so an input box starts out showing its
		/// label. An unknown type gives null.
		/// </summary>
		private Control generateControl(string name, Type controlType)
		{
			if(controlType == GUIElementData.CheckBoxType)
			{
				return new CheckBox(){Text=name, AutoSize=true};
			}
			if(controlType == GUIElementData.InputBoxType)
			{
				return new TextBox(){Text=name, AutoSize=true};
			}
			if(controlType == GUIElementData.LabelType)
			{
				return new Label(){Text=name, AutoSize=true};
			}
			return null;
		}
		/// <summary>
		/// Only a checkbox uses a stored value. A stored string for an input box is not applied,
		/// and the box keeps its label text.
		/// </summary>
		private Control generateControl(string name, Type controlType, object controlStatus)
		{
			Control ctrl = this.generateControl(name, controlType);
			if(controlType == GUIElementData.CheckBoxType)
			{
				((CheckBox)ctrl).Checked = (bool)controlStatus;
			}
			return ctrl;
		}
		/// <summary>
		/// Labels go on the panel but not into the map. A DataKey that appears twice makes
		/// Dictionary.Add throw.
		/// </summary>
		private Dictionary<string, Control> generateGUIElements(TableLayoutPanel panel, List<GUIElementData> data, Dictionary<string, object> storedGUIData)
		{
			Dictionary<string, Control> newGuiData = new Dictionary<string, Control>();
			foreach(GUIElementData input in data){
				
				Control newControl = null;
				if(storedGUIData != null && storedGUIData.ContainsKey(input.DataKey))
				{
					newControl = this.generateControl(input.LabelString, input.ControlType, storedGUIData[input.DataKey]);
				}
				else
				{
					newControl = this.generateControl(input.LabelString, input.ControlType);
				}
				if(input.ControlType != GUIElementData.LabelType){
					newGuiData.Add(input.DataKey, newControl);
				}
				panel.Controls.Add(newControl);
			}
			return newGuiData;
		}
		/// <summary>
		/// Labels give null and are left out of the result. A DataKey missing from guiData throws
		/// KeyNotFoundException.
		/// </summary>
		private Dictionary<string, object> generateGUIResult(List<GUIElementData> inputData, Dictionary<string, Control> guiData)
		{
			Dictionary<string, object> returnedData = new Dictionary<string, object>();
			foreach(GUIElementData datum in inputData){
				object result = retrieveGUIElementResult(datum, guiData);
				if(result != null)
				{
					returnedData.Add(datum.DataKey, result);
				}
			}
			return returnedData;
		}
		public EALABuildScript getScriptInterface()
		{
			return this.buildScriptInstance;
		}
		/// <summary>
		/// Lays out the form's controls and wires the splitter, build, save, clear, tree
		/// double-click, FormClosing and Load handlers.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModStudioUI));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.grpModBuild = new System.Windows.Forms.GroupBox();
			this.flwModOptions = new System.Windows.Forms.FlowLayoutPanel();
			this.cmbMods = new System.Windows.Forms.ComboBox();
			this.grpModBuildOptions = new System.Windows.Forms.GroupBox();
			this.buttonBuildMod = new System.Windows.Forms.Button();
			this.outputTabs = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.rtbGUIOutput = new System.Windows.Forms.RichTextBox();
			this.buttonSaveBuildLog = new System.Windows.Forms.Button();
			this.clearBuildLog = new System.Windows.Forms.Button();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.tvErrorView = new System.Windows.Forms.TreeView();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.brwsrDocumentation = new System.Windows.Forms.WebBrowser();
			this.saveBuildLog = new System.Windows.Forms.SaveFileDialog();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.grpModBuild.SuspendLayout();
			this.flwModOptions.SuspendLayout();
			this.outputTabs.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.flowLayoutPanel1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.outputTabs);
			this.splitContainer1.Size = new System.Drawing.Size(481, 407);
			this.splitContainer1.SplitterDistance = 159;
			this.splitContainer1.TabIndex = 1;
			this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.grpModBuild);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.MinimumSize = new System.Drawing.Size(159, 407);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(159, 407);
			this.flowLayoutPanel1.TabIndex = 0;
			// 
			// grpModBuild
			// 
			this.grpModBuild.AutoSize = true;
			this.grpModBuild.Controls.Add(this.flwModOptions);
			this.grpModBuild.Location = new System.Drawing.Point(3, 3);
			this.grpModBuild.Name = "grpModBuild";
			this.grpModBuild.Size = new System.Drawing.Size(153, 158);
			this.grpModBuild.TabIndex = 7;
			this.grpModBuild.TabStop = false;
			this.grpModBuild.Text = "Mod Build";
			// 
			// flwModOptions
			// 
			this.flwModOptions.Controls.Add(this.cmbMods);
			this.flwModOptions.Controls.Add(this.grpModBuildOptions);
			this.flwModOptions.Controls.Add(this.buttonBuildMod);
			this.flwModOptions.Location = new System.Drawing.Point(6, 19);
			this.flwModOptions.Name = "flwModOptions";
			this.flwModOptions.Size = new System.Drawing.Size(141, 120);
			this.flwModOptions.TabIndex = 9;
			// 
			// cmbMods
			// 
			this.cmbMods.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMods.FormattingEnabled = true;
			this.cmbMods.Location = new System.Drawing.Point(3, 3);
			this.cmbMods.Name = "cmbMods";
			this.cmbMods.Size = new System.Drawing.Size(138, 21);
			this.cmbMods.TabIndex = 11;
			// 
			// grpModBuildOptions
			// 
			this.grpModBuildOptions.Location = new System.Drawing.Point(3, 30);
			this.grpModBuildOptions.Name = "grpModBuildOptions";
			this.grpModBuildOptions.Size = new System.Drawing.Size(138, 30);
			this.grpModBuildOptions.TabIndex = 9;
			this.grpModBuildOptions.TabStop = false;
			this.grpModBuildOptions.Text = "Mod Build Options";
			// 
			// buttonBuildMod
			// 
			this.buttonBuildMod.Location = new System.Drawing.Point(3, 66);
			this.buttonBuildMod.Name = "buttonBuildMod";
			this.buttonBuildMod.Size = new System.Drawing.Size(138, 30);
			this.buttonBuildMod.TabIndex = 10;
			this.buttonBuildMod.Text = "Build Mod";
			this.buttonBuildMod.UseVisualStyleBackColor = true;
			this.buttonBuildMod.Click += new System.EventHandler(this.buttonBuildMod_Click);
			// 
			// outputTabs
			// 
			this.outputTabs.Controls.Add(this.tabPage1);
			this.outputTabs.Controls.Add(this.tabPage2);
			this.outputTabs.Controls.Add(this.tabPage3);
			this.outputTabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.outputTabs.Location = new System.Drawing.Point(0, 0);
			this.outputTabs.Name = "outputTabs";
			this.outputTabs.SelectedIndex = 0;
			this.outputTabs.Size = new System.Drawing.Size(318, 407);
			this.outputTabs.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.splitContainer2);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(310, 381);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Build Log";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// splitContainer2
			// 
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitContainer2.IsSplitterFixed = true;
			this.splitContainer2.Location = new System.Drawing.Point(3, 3);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.Controls.Add(this.rtbGUIOutput);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.buttonSaveBuildLog);
			this.splitContainer2.Panel2.Controls.Add(this.clearBuildLog);
			this.splitContainer2.Size = new System.Drawing.Size(304, 375);
			this.splitContainer2.SplitterDistance = 340;
			this.splitContainer2.TabIndex = 8;
			// 
			// rtbGUIOutput
			// 
			this.rtbGUIOutput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtbGUIOutput.Location = new System.Drawing.Point(0, 0);
			this.rtbGUIOutput.Name = "rtbGUIOutput";
			this.rtbGUIOutput.ReadOnly = true;
			this.rtbGUIOutput.Size = new System.Drawing.Size(304, 340);
			this.rtbGUIOutput.TabIndex = 1;
			this.rtbGUIOutput.Text = "";
			// 
			// buttonSaveBuildLog
			// 
			this.buttonSaveBuildLog.Location = new System.Drawing.Point(36, 2);
			this.buttonSaveBuildLog.Name = "buttonSaveBuildLog";
			this.buttonSaveBuildLog.Size = new System.Drawing.Size(101, 28);
			this.buttonSaveBuildLog.TabIndex = 1;
			this.buttonSaveBuildLog.Text = "Save Build Log";
			this.buttonSaveBuildLog.UseVisualStyleBackColor = true;
			this.buttonSaveBuildLog.Click += new System.EventHandler(this.buttonSaveBuildLog_Click);
			// 
			// clearBuildLog
			// 
			this.clearBuildLog.Location = new System.Drawing.Point(181, 2);
			this.clearBuildLog.Name = "clearBuildLog";
			this.clearBuildLog.Size = new System.Drawing.Size(89, 28);
			this.clearBuildLog.TabIndex = 0;
			this.clearBuildLog.Text = "Clear Build Log";
			this.clearBuildLog.UseVisualStyleBackColor = true;
			this.clearBuildLog.Click += new System.EventHandler(this.clearBuildLog_Click);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.tvErrorView);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(310, 381);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Error Log";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// tvErrorView
			// 
			this.tvErrorView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvErrorView.Location = new System.Drawing.Point(3, 3);
			this.tvErrorView.Name = "tvErrorView";
			this.tvErrorView.Size = new System.Drawing.Size(304, 375);
			this.tvErrorView.TabIndex = 0;
			this.tvErrorView.DoubleClick += new System.EventHandler(this.tvErrorView_DoubleClick);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.brwsrDocumentation);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage3.Size = new System.Drawing.Size(310, 381);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Documentation";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// brwsrDocumentation
			// 
			this.brwsrDocumentation.Dock = System.Windows.Forms.DockStyle.Fill;
			this.brwsrDocumentation.Location = new System.Drawing.Point(3, 3);
			this.brwsrDocumentation.MinimumSize = new System.Drawing.Size(20, 20);
			this.brwsrDocumentation.Name = "brwsrDocumentation";
			this.brwsrDocumentation.Size = new System.Drawing.Size(304, 375);
			this.brwsrDocumentation.TabIndex = 0;
			// 
			// saveBuildLog
			// 
			this.saveBuildLog.FileName = "buildlog.txt";
			this.saveBuildLog.Filter = "Text file|*.txt";
			// 
			// ModStudioUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(481, 407);
			this.Controls.Add(this.splitContainer1);
			this.Name = "ModStudioUI";
			this.Text = "Red Alert 3 Mod BuildStudio Auto    By J.D.Sample";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.grpModBuild.ResumeLayout(false);
			this.flwModOptions.ResumeLayout(false);
			this.outputTabs.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Returns true once the tool has started; the step's outcome comes later from
		/// executableExited. Returns false only when FileName is not an existing file, and
		/// runBuildStep then fails the step. RedirectOutput needs CreateWindow false, because .NET
		/// refuses to redirect output when UseShellExecute is true.
		/// </summary>
		private bool launchExecutable(RunExecutableArguments args)
		{
			if (File.Exists(args.FileName))
			{
				this.currentRunningProcess = new Process();
				this.currentRunningProcess.StartInfo.FileName = args.FileName;
				this.currentRunningProcess.StartInfo.Arguments = args.Arguments;
				this.currentRunningProcess.StartInfo.CreateNoWindow = !args.CreateWindow;
				this.currentRunningProcess.StartInfo.UseShellExecute = args.CreateWindow;
				this.currentRunningProcess.StartInfo.RedirectStandardError = args.RedirectOutput;
				this.currentRunningProcess.StartInfo.RedirectStandardOutput = args.RedirectOutput;
				this.redirectOutput = args.RedirectOutput;
				// .NET raises Exited only after EnableRaisingEvents is set.
				this.currentRunningProcess.Exited += new System.EventHandler(this.executableExited);
				this.currentRunningProcess.EnableRaisingEvents = true;
				// The Exited handler waits on this lock, so a tool that ends at once is handled only
				// after processRunning is set and the reader thread has started.
				lock (this.currentRunningProcess) {
					this.currentRunningProcess.Start();
					this.processRunning = true;
					if (args.RedirectOutput) {
						// Standard error is read and dropped, so that a full pipe cannot block the tool.
						this.currentRunningProcess.BeginErrorReadLine();
						this.currentProcessOutputReader = new System.Threading.Thread(new System.Threading.ThreadStart(this.readProcessOutputControl));
						this.currentProcessOutputReader.Start();
					}
				}
				return true;
			}
			this.displayLine("Failed to find executable: " + args.FileName);
			return false;
		}
		/// <summary>
		/// Compiles the script in memory against System.dll and EALABuild.dll. Compiler errors are
		/// written to the log, and the exception below follows. If several types implement
		/// EALABuildScript, the last one found is used. Each such type needs a public parameterless
		/// constructor.
		/// </summary>
		private void loadBuildScript()
		{
			CSharpCodeProvider provider = new CSharpCodeProvider();
			CompilerParameters parameters = new CompilerParameters(new string[]{"System.dll", "EALABuild.dll"});
			parameters.GenerateExecutable = false;
			parameters.GenerateInMemory = true;

			CompilerResults results = provider.CompileAssemblyFromFile(parameters, new string[]{buildscript} );
			if (results.Errors.HasErrors)
			{
				foreach (CompilerError error in results.Errors)
				{
					this.displayLine(error.ErrorText);
				}
			}
			else
			{
				Type[] types = results.CompiledAssembly.GetTypes();
				
				for (int i = 0; i < types.Length; ++i) {
					Type[] interfaces = types[i].GetInterfaces ();
					for (int j = 0; j < interfaces.Length; ++j) {
						if (interfaces [j] == typeof(EALABuild.EALABuildScript)) {
							// this is it
							this.buildScriptInstance = (EALABuildScript)types [i].GetConstructor (Type.EmptyTypes).Invoke (Type.EmptyTypes);
						}
					}
				}
			}
			if(this.buildScriptInstance == null){
				throw new System.InvalidOperationException("No type found in " + this.buildscript + " which implements interface EALABuildScript");
			}
		}
		/// <summary>
		/// Each subfolder name under the mod folder becomes a combo box item. If the folder is
		/// missing, the list stays empty and OnShown throws.
		/// </summary>
		private void loadModNames()
		{
			if (Directory.Exists(StaticPaths.ModFolderPath))
			{
				string[] mods = Directory.GetDirectories(StaticPaths.ModFolderPath);
				foreach (string mod in mods)
				{
					string modName = mod.Substring(mod.LastIndexOf(Path.DirectorySeparatorChar) + 1);
					this.cmbMods.Items.Add(modName);
				}
			}
		}
		/// <summary>
		/// Reads a fixed key under HKEY_LOCAL_MACHINE. BuildHelper is told the value only when the
		/// key exists and the value is not empty.
		/// </summary>
		private void loadUserDataLeafName()
		{
			RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
			RegistryKey ra3 = hklm.OpenSubKey("SOFTWARE\\Electronic Arts\\Electronic Arts\\Red Alert 3");
			if (ra3 != null)
			{
				string userDataLeafName = (string)ra3.GetValue("UserDataLeafName", string.Empty);
				if (userDataLeafName != string.Empty)
				{
					BuildHelper.setUserDataLeafName(userDataLeafName);
				}
			}
		}
		/// <summary>
		/// Logs the result, with the total time when benchmarking is on, and then ends the
		/// application.
		/// </summary>
		public void onBuildComplete()
		{
			this.displayGUILine("Build Completed");
			if(BuildHelper.EnableBenchmarking)
			{
				long ticksTaken = DateTime.UtcNow.Ticks - BuildTimeStart;
				this.displayGUILine("Build time taken: " + TimeSpan.FromTicks(ticksTaken).ToString());
			}
			Application.Exit();
		}
		private void onBuildStart()
		{
			if(BuildHelper.EnableBenchmarking)
			{
				this.BuildTimeStart = DateTime.UtcNow.Ticks;
			}
		}
		/// <summary>
		/// The flag is set before the script is called back, so any copy or delete loop that
		/// resumes after the callback stops.
		/// </summary>
		private void onStepFailure()
		{
			this.stepFailed = true;
			this.buildScriptInstance.onStepFailure(this.currentStepId);
		}
		private void onStepSuccess()
		{
			if(BuildHelper.EnableBenchmarking)
			{
				long ticksTaken = DateTime.UtcNow.Ticks - StepTimeStart;
				this.displayGUILine("Step time taken: " + TimeSpan.FromTicks(ticksTaken).ToString());
			}
			this.buildScriptInstance.onStepSuccess(this.currentStepId);
		}
		/// <summary>
		/// When a line holds more than one marker, Critical takes priority over Error, and Error
		/// over Warning. Only Critical fails the step. A marked line goes to the tree through
		/// Invoke and returns "", so it is left out of the gathered text. Example: "[3] Error: bad"
		/// gives an error node " Error: bad".
		/// </summary>
		public string processInputLine(string input)
		{
			if (input.Contains("Critical:"))
			{
				this.stepFailed = true;
				this.Invoke(new WriteDataDelegate(writeCriticalLine), new object[]{input});
				return "";
			}
			else if (input.Contains("Error:"))
			{
				this.Invoke(new WriteDataDelegate(writeErrorLine), new object[]{input});
				return "";
			}
			else if (input.Contains("Warning:"))
			{
				this.Invoke(new WriteDataDelegate(writeWarningLine), new object[]{input});
				return "";
			}
			return input + "\r\n";
		}
		/// <summary>
		/// One pass reads lines until it has 15 plain lines, the stream ends or a marked line
		/// arrives. It flushes the plain text, then handles the marked line, so the log keeps the
		/// tool's order.
		/// </summary>
		public void readProcessOutput()
		{
			try
			{
				string returnVal = "";
				string input = null;
				int i = 0;
				while (i < MAX_READ_LINES && (input = this.currentRunningProcess.StandardOutput.ReadLine()) != null)
				{
					if (breakOnInputLine(input))
					{
						break;
					}
					returnVal += processInputLine(input);
					// Clearing input after each plain line means a non-null input after the loop
					// can only be a marked line that was held back.
					input = null;
					++i;
				}
				Invoke(new WriteDataDelegate(this.writeDataDump), new object[]{returnVal});
				if (input != null)
				{
					processInputLine(input);
				}
			}
			catch (Exception e)
			{
				Invoke(new WriteDataDelegate(this.displayLine), new object[]{e.Message});
			}
		}
		/// <summary>
		/// Body of the reader thread. ReadLine blocks until a line or end of stream arrives, and
		/// the loop ends once executableExited clears processRunning.
		/// </summary>
		public void readProcessOutputControl()
		{
			while (processRunning) 
			{
				this.readProcessOutput ();
				System.Threading.Thread.Sleep (PROCESS_SLEEP_DELAY);
			}
		}
		
		/// <summary>
		/// Clears both the text and the child nodes. Child Tags are offsets into the text, so they
		/// must never outlive it. The three root nodes are kept.
		/// </summary>
		public void resetBuildLog() 
		{
			this.rtbGUIOutput.Clear();
			this.tnCritical.Nodes.Clear();
			this.tnWarning.Nodes.Clear();
			this.tnError.Nodes.Clear();
		}
		/// <summary>
		/// Returns a bool for a checkbox, a string for an input box, and null for labels or any
		/// other type.
		/// </summary>
		private Object retrieveGUIElementResult(GUIElementData inputElement, Dictionary<string, Control> guiData)
		{
			if(inputElement.ControlType != GUIElementData.LabelType)
			{
				if(inputElement.ControlType == GUIElementData.CheckBoxType)
				{
					return ((CheckBox)guiData[inputElement.DataKey]).Checked;
				}
				if(inputElement.ControlType == GUIElementData.InputBoxType)
				{
					return ((TextBox)guiData[inputElement.DataKey]).Text;
				}
			}
			return null;
		}
		/// <summary>
		/// The step id and a cleared failure flag are set before dispatch, so the callbacks report
		/// the right id. A launched tool reports its outcome later; every other step type reports
		/// before it returns. An unhandled step type throws.
		/// </summary>
		public void runBuildStep(int stepId, StepType typeOfStep, object args)
		{
			if (BuildHelper.EnableBenchmarking)
			{
				this.StepTimeStart = DateTime.UtcNow.Ticks;
			}
			
			this.currentStepId = stepId;
			this.stepFailed = false;
			if (args == null) {
				displayLine ("Invalid arguments to runBuildStep, null argument");
				onStepFailure ();
			}
			switch (typeOfStep) {
				case StepType.EXECUTABLE_LAUNCH:
					if (!launchExecutable((RunExecutableArguments)args))
						onStepFailure();
					break;
				case StepType.COPY_FILES:
					copyFilesImpl((EALABuild.CopyFileArguments)args);
					break;
				case StepType.COPY_FILE_LIST:
					copyFileListImpl((CopyFileListArguments)args);
					break;
				case StepType.DELETE_FILES:
					deleteFilesImpl((DeleteFileArguments)args);
					break;
				case StepType.CREATE_DIRECTORY:
					createDirectoryImpl((CreateDirectoryArguments)args);
					break;
				case StepType.WRITE_FILE:
					this.writeFileImpl((WriteFileArguments) args);
					break;
				default:
					throw new InvalidOperationException("This operation has not been implemented.");
			}
		}
		/// <summary>
		/// writeCriticalLine, writeErrorLine and writeWarningLine use these colours for their log
		/// text.
		/// </summary>
		public void setColors(Color critical, Color error, Color warning)
		{
			this.criticalColor = critical;
			this.errorColor    = error;
			this.warningColor  = warning;
		}
		/// <summary>
		/// Example: with a base width of 170, moving the splitter to 200 gives a delta of 30. The
		/// options group, the flow panel and the generated panel each widen by 30, and 200 becomes
		/// the new base.
		/// </summary>
		private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
		{
			int newPanelWidth = splitContainer1.SplitterDistance;
			int delta   = newPanelWidth - this.leftPanelWidth;

			if(splitContainer1.Panel1.Width < MIN_LEFT_WIDTH)
			{
				this.splitContainer1.SplitterDistance = MIN_LEFT_WIDTH;
			}
			else
			{
				this.grpModBuildOptions.Width    += delta;
				this.flwModOptions.Width    += delta;
				if(this.modGUIPanel != null){
					this.modGUIPanel.Width += delta;
				}
				this.leftPanelWidth = newPanelWidth;
				this.rtbGUIOutput.Refresh();
				this.rtbGUIOutput.ScrollToCaret();
			}
		}
		/// <summary>
		/// Root nodes are ignored. A child's Tag holds its line's offset in the log, so
		/// double-clicking one opens the Build Log tab with the caret on that line.
		/// </summary>
		private void tvErrorView_DoubleClick(object sender, EventArgs e)
		{
			TreeView tree = (TreeView)sender;
			TreeNode clicked = tree.SelectedNode;
			if(!clicked.Equals(this.tnCritical) && !clicked.Equals(this.tnError) && !clicked.Equals(this.tnWarning)){
				int selectionStart = (int)clicked.Tag;
				this.outputTabs.SelectedIndex = 0;
				this.rtbGUIOutput.SelectionStart = selectionStart;
				this.rtbGUIOutput.ScrollToCaret();
			}
		}
		/// <summary>
		/// The text length before the append is the offset that tvErrorView_DoubleClick jumps to.
		/// The node text is everything after the first ']', or the whole line if there is none,
		/// since IndexOf gives -1 and the substring starts at 0. Critical nodes get no image index
		/// of their own.
		/// </summary>
		public void writeCriticalLine(string line) 
		{
			int currentLength = this.rtbGUIOutput.Text.Length;
			this.rtbGUIOutput.SelectionColor = this.criticalColor;
			this.rtbGUIOutput.AppendText(line + "\r\n");
			TreeNode node = new TreeNode(line.Substring(line.IndexOf(']')+1));
			node.Tag = currentLength;
			this.tnCritical.Nodes.Add(node);
			this.rtbGUIOutput.ScrollToCaret();
			this.printToConsole (line);
		}
		/// <summary>
		/// After a Critical line has failed the step, the plain text that follows is written in
		/// red.
		/// </summary>
		public void writeDataDump(string dump) 
		{
			if(!stepFailed){
				this.rtbGUIOutput.SelectionColor = Color.Black;
			}else{
				this.rtbGUIOutput.SelectionColor = Color.Red;
			}
			this.rtbGUIOutput.AppendText(dump);
			this.rtbGUIOutput.ScrollToCaret();
			this.printToConsole (dump);
		}
		/// <summary>
		/// Works like writeCriticalLine, but with the error colour, the error icon and the error
		/// root.
		/// </summary>
		public void writeErrorLine(string line) 
		{
			int currentLength = this.rtbGUIOutput.Text.Length;
			this.rtbGUIOutput.SelectionColor = this.errorColor;
			this.rtbGUIOutput.AppendText(line + "\r\n");
			TreeNode node = new TreeNode(line.Substring(line.IndexOf(']')+1));
			node.Tag = currentLength;
			node.ImageIndex = ERROR_IMAGE_INDEX;
			node.SelectedImageIndex = ERROR_IMAGE_INDEX;
			this.tnError.Nodes.Add(node);
			this.rtbGUIOutput.ScrollToCaret();
			this.printToConsole (line);
		}
		/// <summary>
		/// Always returns true; the outcome reaches the script through the step callbacks. A
		/// missing parent folder is created, and an existing file is overwritten.
		/// </summary>
		private bool writeFileImpl(WriteFileArguments args)
		{
			try{
				this.displayDebugLine(args.Path);
				string currentDir = Path.GetDirectoryName(args.Path);
				if(!Directory.Exists(currentDir))
				{
					Directory.CreateDirectory(currentDir);
					this.displayLine("Directory created: " + currentDir);
				}
				File.WriteAllText(args.Path, args.Content);
				this.displayLine("File written: " + args.Path);
				onStepSuccess();
			}catch(Exception ex){
				this.displayLine(ex.Message);
				onStepFailure();
			}
			return true;
		}
		/// <summary>
		/// Works like writeErrorLine, but with the warning colour, the warning icon and the warning
		/// root.
		/// </summary>
		public void writeWarningLine(string line) 
		{
			int currentLength = this.rtbGUIOutput.Text.Length;
			this.rtbGUIOutput.SelectionColor = this.warningColor;
			this.rtbGUIOutput.AppendText(line + "\r\n");
			TreeNode node = new TreeNode(line.Substring(line.IndexOf(']')+1));
			node.Tag = currentLength;
			node.ImageIndex = WARNING_IMAGE_INDEX;
			node.SelectedImageIndex = WARNING_IMAGE_INDEX;
			this.tnWarning.Nodes.Add(node);
			this.rtbGUIOutput.ScrollToCaret();
			this.printToConsole (line);
		}
	}
}
