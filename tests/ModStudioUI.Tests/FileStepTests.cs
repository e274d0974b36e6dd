/*
 * Drives each kind of file step through scripts made by WriteStepScript, which run the listed
 * steps with ids from 1 and print each outcome. Each test then checks the files left behind and
 * the step lines printed. Every test writes a file under Mods/MyMod so that the project named on
 * the command line is found.
 */
using System.IO;
using Xunit;

namespace ModStudioUI.Tests
{
	public class FileStepTests
	{
		/// <summary>
		/// Seven copy steps run in one build, so steps 1 to 6 must all succeed for step 7 to run.
		/// </summary>
		[Fact]
		public void CopyFilesCopiesAFileAFolderOrATreeWithTheirSwitches()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/a.txt", "a");
				run.Write("src/a.xml", "a");
				run.Write("src/b.txt", "b");
				run.Write("src/sub/c.xml", "c");
				run.Write("src/sub/d.txt", "d");
				run.Write("kept/a.xml", "old");
				// In order, the steps copy one file to a named file, a folder's top-level xml
				// files, a whole tree and a tree's xml files. They then copy onto an existing file
				// without Overwrite, and copy a missing source first without and then with
				// RaiseErrors.
				run.WriteStepScript(
					"StepType.COPY_FILES, new CopyFileArguments(){TargetFiles=\"src/a.xml\", DestinationPath=\"one/a.xml\"}",
					"StepType.COPY_FILES, new CopyFileArguments(){TargetFiles=\"src\", DestinationPath=\"flat\", Filter=\"*.xml\"}",
					"StepType.COPY_FILES, new CopyFileArguments(){TargetFiles=\"src\", DestinationPath=\"tree\", Recursive=true}",
					"StepType.COPY_FILES, new CopyFileArguments(){TargetFiles=\"src\", DestinationPath=\"xml\", Recursive=true, Filter=\"*.xml\"}",
					"StepType.COPY_FILES, new CopyFileArguments(){TargetFiles=\"src/a.xml\", DestinationPath=\"kept/a.xml\"}",
					"StepType.COPY_FILES, new CopyFileArguments(){TargetFiles=\"missing.xml\", DestinationPath=\"one/m.xml\"}",
					"StepType.COPY_FILES, new CopyFileArguments(){TargetFiles=\"missing.xml\", DestinationPath=\"one/m.xml\", RaiseErrors=true}");
				string output = run.Start("-script steps.cs cmd,MyMod,MyMod,1.0");
				Assert.Equal("a", File.ReadAllText(run.PathOf("one/a.xml")));
				Assert.True(File.Exists(run.PathOf("flat/a.xml")));
				// Without Recursive the filter copies only src's own a.xml, so neither b.txt nor
				// the sub folder comes across.
				Assert.False(File.Exists(run.PathOf("flat/b.txt")));
				Assert.False(Directory.Exists(run.PathOf("flat/sub")));
				Assert.Equal("d", File.ReadAllText(run.PathOf("tree/sub/d.txt")));
				Assert.True(File.Exists(run.PathOf("tree/b.txt")));
				// Recursive with a filter keeps the folder shape but only matching files:
				// sub/c.xml is copied, while sub/d.txt and b.txt are not.
				Assert.True(File.Exists(run.PathOf("xml/sub/c.xml")));
				Assert.False(File.Exists(run.PathOf("xml/sub/d.txt")));
				Assert.False(File.Exists(run.PathOf("xml/b.txt")));
				// Overwrite off keeps an existing file; errors not raised let the build go on.
				Assert.Equal("old", File.ReadAllText(run.PathOf("kept/a.xml")));
				Assert.Contains("Step 6 succeeded", output);
				Assert.Contains("No file found: missing.xml", output);
				// With RaiseErrors the same missing source fails step 7, and the script's
				// onStepFailure then completes the build.
				Assert.Contains("Step 7 failed", output);
			}
		}

		[Fact]
		public void CopyFileListCopiesEachFileToTheDestinationPath()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/a.txt", "a");
				run.Write("src/a.xml", "a");
				run.Write("src/b.xml", "b");
				// Both listed files go to the one DestinationPath, so with Overwrite the file
				// copied last, b.xml, is what out.xml holds.
				run.WriteStepScript("StepType.COPY_FILE_LIST, new CopyFileListArguments(){FileList=new List<string>(){\"src/a.xml\", \"src/b.xml\"}, DestinationPath=\"list/out.xml\", Overwrite=true}");
				string output = run.Start("-script steps.cs cmd,MyMod,MyMod,1.0");
				Assert.Contains("File copied: src/a.xml to list/out.xml", output);
				Assert.Equal("b", File.ReadAllText(run.PathOf("list/out.xml")));
				Assert.Contains("Step 1 succeeded", output);
			}
		}

		[Fact]
		public void DeleteFilesDeletesAFileAFolderOrATree()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/a.txt", "a");
				run.Write("del/one.txt", "1");
				run.Write("del/flat/x.tmp", "x");
				run.Write("del/flat/x.keep", "x");
				run.Write("del/whole/sub/x.txt", "x");
				run.Write("del/tree/x.tmp", "x");
				run.Write("del/tree/a/y.tmp", "y");
				run.Write("del/tree/a/b/z.tmp", "z");
				run.Write("del/tree/a/b/z.keep", "z");
				// The steps delete one file, a folder's top-level .tmp files, a whole tree, every
				// .tmp file at any depth of a tree, and a missing file with RaiseErrors.
				run.WriteStepScript(
					"StepType.DELETE_FILES, new DeleteFileArguments(){Path=\"del/one.txt\"}",
					"StepType.DELETE_FILES, new DeleteFileArguments(){Path=\"del/flat\", Filter=\"*.tmp\"}",
					"StepType.DELETE_FILES, new DeleteFileArguments(){Path=\"del/whole\", Recursive=true}",
					"StepType.DELETE_FILES, new DeleteFileArguments(){Path=\"del/tree\", Recursive=true, Filter=\"*.tmp\"}",
					"StepType.DELETE_FILES, new DeleteFileArguments(){Path=\"del/missing.txt\", RaiseErrors=true}");
				string output = run.Start("-script steps.cs cmd,MyMod,MyMod,1.0");
				Assert.False(File.Exists(run.PathOf("del/one.txt")));
				Assert.False(File.Exists(run.PathOf("del/flat/x.tmp")));
				Assert.True(File.Exists(run.PathOf("del/flat/x.keep")));
				// Recursive with no filter removes the folder itself, not only its files.
				Assert.False(Directory.Exists(run.PathOf("del/whole")));
				Assert.Empty(Directory.GetFiles(run.PathOf("del/tree"), "*.tmp", SearchOption.AllDirectories));
				// A filtered recursive delete leaves other files and the folders holding them.
				Assert.True(File.Exists(run.PathOf("del/tree/a/b/z.keep")));
				Assert.Contains("Step 4 succeeded", output);
				Assert.Contains("Step 5 failed", output);
			}
		}

		[Fact]
		public void CreateDirectoryAndWriteFileMakeWhatTheyName()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/a.txt", "a");
				run.Write("existing/a.txt", "a");
				// The write step is expected to create the missing written/sub folders before
				// writing the file.
				run.WriteStepScript(
					"StepType.CREATE_DIRECTORY, new CreateDirectoryArguments(){Path=\"made/dir\"}",
					"StepType.WRITE_FILE, new WriteFileArguments(){Path=\"written/sub/file.txt\", Content=\"hello\"}",
					"StepType.CREATE_DIRECTORY, new CreateDirectoryArguments(){Path=\"existing\"}");
				string output = run.Start("-script steps.cs cmd,MyMod,MyMod,1.0");
				Assert.True(Directory.Exists(run.PathOf("made/dir")));
				Assert.Contains("Step 1 succeeded", output);
				Assert.Equal("hello", File.ReadAllText(run.PathOf("written/sub/file.txt")));
				Assert.Contains("Step 2 succeeded", output);
				// A folder that is already there is what the step asks for.
				Assert.True(File.Exists(run.PathOf("existing/a.txt")));
				Assert.Contains("Step 3 succeeded", output);
			}
		}
	}
}
