/*
 * Checks that closing the window writes the options to defaultscript.cs.guidata and that the next
 * start still builds with that file in place.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Xunit;

namespace ModStudioUI.Tests
{
	public class SavedOptionsTests
	{
		[Fact]
		public void OptionsAreSavedOnCloseUnderTheScriptsHashAndReadAtTheNextStart()
		{
			using (ModStudioRun run = new ModStudioRun())
			{
				run.Write("Mods/MyMod/a.txt", "a");
				Assert.Contains("Build Completed", run.Start("cmd,MyMod,MySku,3.1,2"));
				Dictionary<string, object> saved = new Dictionary<string, object>();
				using (BinaryReader reader = new BinaryReader(File.OpenRead(run.PathOf("defaultscript.cs.guidata"))))
				{
					byte[] hash = new SHA1CryptoServiceProvider().ComputeHash(File.ReadAllBytes(run.PathOf("defaultscript.cs")));
					// The file opens with the SHA-1 hash of the script, preceded by its length.
					Assert.Equal(hash, reader.ReadBytes(reader.ReadInt32()));
					for (int count = reader.ReadInt32(); count > 0; --count)
					{
						string key = reader.ReadString();
						// Each entry holds a key, then a flag that is true when a bool follows,
						// then that bool or else a string.
						saved[key] = reader.ReadBoolean() ? (object)reader.ReadBoolean() : reader.ReadString();
					}
				}
				Assert.Equal(false, saved["step1"]);
				Assert.Equal(true, saved["step2"]);
				Assert.Equal("3.1", saved["modversion"]);
				Assert.Equal("MySku", saved["skudefname"]);
				// There are six values: the four step boxes and two input boxes of the default
				// script. Its two labels hold no value.
				Assert.Equal(6, saved.Count);

				Directory.Delete(run.PathOf("BuiltMods"), true);
				Assert.Contains("Build Completed", run.Start("cmd,MyMod,MySku,3.1,2"));
				Assert.True(File.Exists(run.PathOf("BuiltMods/MyMod/a.txt")));
			}
		}
	}
}
