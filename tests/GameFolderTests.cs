/*
 * Tests three things: finding the Packs folder from a Steam path, the checks that refuse a bad
 * Packs folder, and PacksDirectoryReader's hashing and mod id. Each test builds a fake game tree
 * under its own temp root with MakePacks, which writes one empty file for each known name. Dispose
 * removes the root.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Xunit;

namespace BrutalLegendModManager.Tests
{
    public class GameFolderTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(this.root)) Directory.Delete(this.root, true);
        }

        /// <summary>Makes base/BrutalLegend/Win/Packs with an empty file for every known name; returns the Packs path.</summary>
        internal static string MakePacks(string baseDir, bool reverse = false)
        {
            var packs = Path.Combine(baseDir, "BrutalLegend", "Win", "Packs");
            Directory.CreateDirectory(packs);
            var names = AllKnownFilesList.Instance.Select(x => x.FilenameOnly);
            // With reverse set, the same files are written in the opposite order, which lets a
            // test show that the mod id does not depend on creation order.
            foreach (var n in reverse ? names.Reverse() : names)
                File.WriteAllBytes(Path.Combine(packs, n), Array.Empty<byte>());
            return packs;
        }

        [Theory]
        [InlineData("S/steamapps/common/BrutalLegend/Win/Packs")]
        [InlineData("S/steamapps/common/BrutalLegend")]
        [InlineData("S")]
        public void FromSteamDirAcceptsPacksGameOrSteamFolder(string given)
        {
            // All three starting points must resolve to the same game folder, and the Packs folder
            // and both config file paths are built from it.
            var d = BrutalDirectories.FromSteamDir(Path.Combine(this.root, given));
            var bl = Path.Combine(this.root, "S", "steamapps", "common", "BrutalLegend");
            Assert.Equal(Path.Combine(bl, "Win", "Packs"), d.PacksDir);
            Assert.Equal(Path.Combine(bl, "Data", "Config", "Buddha.cfg"), d.BlConfigOverridesFilePath);
            Assert.Equal(Path.Combine(bl, "Data", "Config", "BuddhaDefault.cfg"), d.BlConfigDefaultsFilePath);
        }

        [Theory]
        [InlineData("nopacks", "packs folder could not be found")]
        [InlineData("missing", "'Man_Gfx.~p' was not found")]
        [InlineData("subfolder", "'Extra' was found")]
        public void CheckFilesOnlyRefusesBadPacksFolder(string fault, string message)
        {
            var packs = Path.Combine(this.root, "BrutalLegend", "Win", "Packs");
            // nopacks creates nothing at all; the other cases start from a complete Packs folder
            // and spoil it in one way.
            if (fault != "nopacks") MakePacks(this.root);
            if (fault == "missing") File.Delete(Path.Combine(packs, "Man_Gfx.~p"));
            if (fault == "subfolder") Directory.CreateDirectory(Path.Combine(packs, "Extra"));
            // The check is given the game folder rather than Packs, so it also goes through
            // FromSteamDir's resolution.
            var ex = Assert.ThrowsAny<Exception>(() => PacksDirectoryReader.CheckFilesOnly(BrutalDirectories.FromSteamDir(Path.Combine(this.root, "BrutalLegend"))));
            Assert.Contains(message, ex.Message);
        }

        [Fact]
        public void ReaderHashesEveryFileAndReportsProgressBeforeEach()
        {
            var packs = MakePacks(this.root);
            File.WriteAllText(Path.Combine(packs, "extra.bin"), "hello");
            // There is one extra file beyond the known list. Every file in Packs is counted, so
            // indexes run from 0 to n-1 and each report carries n as the total.
            var n = AllKnownFilesList.Instance.Count + 1;
            var seen = new List<FileStartingHashProgress>();
            var r = new PacksDirectoryReader(BrutalDirectories.FromSteamDir(packs), seen.Add, null);
            Assert.Equal(Enumerable.Range(0, n), seen.Select(x => x.FileIndex));
            Assert.All(seen, x => Assert.Equal(n, x.TotalFiles));
            Assert.Equal(n, r.FoundFiles.Count);
            var sha1 = System.Security.Cryptography.HashAlgorithmName.SHA1;
            // Looking up "EXTRA.bin" shows that keys ignore case. The known files are empty, so
            // their SHA-1 equals that of empty text.
            Assert.True(r.FoundFiles.ByKey("EXTRA.bin").Sha1.IsSameHash(Utilities.SimpleHash.ComputeFromText("hello", sha1)));
            Assert.True(r.FoundFiles.ByKey("Man_Gfx.~p").Sha1.IsSameHash(Utilities.SimpleHash.ComputeFromText("", sha1)));
        }

        [Fact]
        public void ModIdFollowsContentsNotOrderOrTimes()
        {
            var a = MakePacks(Path.Combine(this.root, "a"));
            var b = MakePacks(Path.Combine(this.root, "b"), true);
            // On b, only a write time changes, and that must leave the id alone; writing new
            // content must change it.
            File.SetLastWriteTimeUtc(Path.Combine(b, "Man_Gfx.~p"), new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            ModIdHash Read(string p) => new PacksDirectoryReader(BrutalDirectories.FromSteamDir(p), null, null).ModId;
            var idA = Read(a);
            Assert.Equal(idA, Read(b));
            File.WriteAllText(Path.Combine(b, "Man_Gfx.~p"), "x");
            Assert.NotEqual(idA, Read(b));
        }
    }
}
