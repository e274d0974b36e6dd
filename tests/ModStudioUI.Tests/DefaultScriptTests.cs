/*
 * Runs the shipped default build script end to end in a ModStudioRun folder and checks the files
 * each ticked step leaves behind. Each command line is read here as the mod name, then the skudef
 * name, then the version, then the numbers of the steps to tick; the asserted paths rely on that
 * order.
 */
using System.IO;
using Xunit;

namespace ModStudioUI.Tests
{
	public class DefaultScriptTests
	{
		[Fact]
		public void DefaultBuildCopiesWritesTheSkudefAndInstalls()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/readme.txt", "hello");
				run.Write("Mods/MyMod/data/units.xml", "<units/>");
				// All four steps are ticked. MySku and 2.5 give MySku_2.5.skudef, which step 3
				// writes and step 4 copies on install.
				string output = run.Start("cmd,MyMod,MySku,2.5,1,2,3,4");
				Assert.Contains("Build Completed", output);
				Assert.Equal("hello", File.ReadAllText(run.PathOf("BuiltMods/MyMod/readme.txt")));
				Assert.Equal("<units/>", File.ReadAllText(run.PathOf("BuiltMods/MyMod/data/units.xml")));
				string skudef = File.ReadAllText(run.PathOf("BuiltMods/MyMod/MySku_2.5.skudef"));
				Assert.Contains("MyMod", skudef);
				Assert.Contains("2.5", skudef);
				// Start points HOME at the home folder, so the expected install folder lies under
				// home/Mod User Data.
				string installed = run.PathOf("home/Mod User Data/Mods/MyMod/");
				Assert.True(File.Exists(installed + "data/units.xml"));
				Assert.True(File.Exists(installed + "MySku_2.5.skudef"));
				// The script turns benchmarking on.
				Assert.Contains("Step time taken", output);
				Assert.Contains("Build time taken", output);
			}
		}

		[Fact]
		public void DefaultBuildRunsOnlyTheNamedSteps()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/readme.txt", "hello");
				run.Write("BuiltMods/MyMod/stale.txt", "old");
				// Only step 2 is ticked. Without step 1 the stale file survives, and without steps
				// 3 and 4 no skudef or install folder appears.
				string output = run.Start("cmd,MyMod,MySku,2.5,2");
				Assert.Contains("Build Completed", output);
				Assert.True(File.Exists(run.PathOf("BuiltMods/MyMod/readme.txt")));
				Assert.True(File.Exists(run.PathOf("BuiltMods/MyMod/stale.txt")));
				Assert.False(File.Exists(run.PathOf("BuiltMods/MyMod/MySku_2.5.skudef")));
				Assert.False(Directory.Exists(run.PathOf("home/Mod User Data")));
			}
		}

		[Fact]
		public void UserDataLeafNameFromTheRegistryNamesTheInstallFolder()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/readme.txt", "hello");
				// Mono keeps the registry in files, here in the working folder.
				run.Write("registry/LocalMachine/software/electronic arts/electronic arts/red alert 3/values.xml",
					"<values><value name=\"UserDataLeafName\" type=\"string\">Leaf Data</value></values>");
				// Only steps 2 and 4 are ticked. The install folder is expected to take the leaf
				// name from the registry value instead of Mod User Data.
				Assert.Contains("Build Completed", run.Start("cmd,MyMod,MySku,2.5,2,4"));
				Assert.True(File.Exists(run.PathOf("home/Leaf Data/Mods/MyMod/readme.txt")));
			}
		}
	}
}
