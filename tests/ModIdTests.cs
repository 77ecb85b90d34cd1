/*
 * Tests how a mod id is derived, both from a mod's listed inner files through
 * SelectableMod.FromZip and from a Packs folder through PacksDirectoryReader. Mod builds a one-zip
 * mod around the given files, using a fixed key, description and zip hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BrutalLegendModManager.Utilities;
using Xunit;

namespace BrutalLegendModManager.Tests
{
    public class ModIdTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(this.root)) Directory.Delete(this.root, true);
        }

        private static SelectableMod Mod(params SiteInnerFile[] files) =>
            SelectableMod.FromZip(new SiteZipFileJson("k", "d", "x.zip", "", new SiteFileKeyJson("k", 1, 0, SimpleHash.ComputeFromText("zip", HashAlgorithmName.SHA1), new SiteInnerFileList(files))));

        [Theory]
        [InlineData("Man_Gfx.~p", true, true)]
        [InlineData("MAN_GFX.~P", true, true)]
        [InlineData("data/Man_Gfx.~p", true, true)]
        [InlineData("Man_Gfx.~p", false, false)]
        [InlineData("New.~p", false, false)]
        public void ModIdMatchesOriginalOnlyWhenKnownFilesAreUnchanged(string path, bool knownHash, bool sameAsOriginal)
        {
            // A file with the stock Man_Gfx.~p hash keeps the id equal to the original game's,
            // whatever its case or folder. A changed hash changes the id, and so does a new file
            // name.
            var sha = knownHash ? AllKnownFilesList.Instance.ByKey("Man_Gfx.~p").Sha1 : SimpleHash.ComputeFromText("changed", HashAlgorithmName.SHA1);
            var id = Mod(new SiteInnerFile(path, sha)).ModId;
            Assert.Equal(sameAsOriginal, id == SelectableMod.CreateOriginal().ModId);
        }

        [Fact]
        public void PacksFolderMatchingModGivesThatModsId()
        {
            var packs = GameFolderTests.MakePacks(this.root);
            var empty = SimpleHash.ComputeFromText("", HashAlgorithmName.SHA1);
            // The mod lists every known name plus aaa.bin, all with the empty-text hash, so it
            // matches the folder once aaa.bin is written empty.
            var mod = Mod(AllKnownFilesList.Instance.Select(x => x.FilenameOnly).Append("aaa.bin").Select(x => new SiteInnerFile(x, empty)).ToArray());
            File.WriteAllText(Path.Combine(packs, "aaa.bin"), "");
            ModIdHash Read() => new PacksDirectoryReader(BrutalDirectories.FromSteamDir(packs), null, null).ModId;
            Assert.Equal(mod.ModId, Read());
            Assert.NotEqual(SelectableMod.CreateOriginal().ModId, Read());
            // Removing the extra file makes the folder differ from the mod, so the two ids must no
            // longer match.
            File.Delete(Path.Combine(packs, "aaa.bin"));
            Assert.NotEqual(mod.ModId, Read());
        }
    }
}
