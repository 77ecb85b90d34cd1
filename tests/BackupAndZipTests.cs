/*
 * Tests restoring game files from KnownFilesBackup and the two ZipExtractor lookups. Each test
 * runs in a fresh temp folder with backup and packs subfolders, and Dispose deletes that folder.
 * MakeZip builds small archives whose entries hold "content of " plus the entry name, so a test
 * can tell which entry was extracted.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using BrutalLegendModManager.Utilities;
using Xunit;

namespace BrutalLegendModManager.Tests
{
    public class BackupAndZipTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string backupDir, packsDir;

        public BackupAndZipTests()
        {
            backupDir = Directory.CreateDirectory(Path.Combine(dir, "backup")).FullName;
            packsDir = Directory.CreateDirectory(Path.Combine(dir, "packs")).FullName;
        }

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Wraps one known file, looked up by name, as the list that UnzipFiles expects.
        /// </summary>
        static MatchingKnownFileList Known(string name) => new MatchingKnownFileList(new[] { AllKnownFilesList.Instance.ByKey(name) });

        string MakeZip(params string[] entries)
        {
            var path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var e in entries)
                {
                    using (var w = new StreamWriter(zip.CreateEntry(e).Open())) { w.Write("content of " + e); }
                }
            }
            return path;
        }

        [Fact]
        public void Backup_RestoresOverwrittenFile_AndIsFoundByNewInstance()
        {
            var name = "Man_Gfx.~p";
            var gameFile = Path.Combine(packsDir, name);
            File.WriteAllText(gameFile, "original");
            // The backup is taken before the game file is overwritten, so a restore must bring
            // back "original". A second KnownFilesBackup on the same folder must still find it,
            // with its key matched regardless of case.
            new KnownFilesBackup(backupDir).AddNew(new FileInfo(gameFile));
            File.WriteAllText(gameFile, "modded!!");

            var again = new KnownFilesBackup(backupDir);
            Assert.True(again.ZippedFiles.ContainsKey("man_gfx.~P"));
            Assert.Equal(1, again.ZippedFiles.Count);
            again.UnzipFiles(Known(name), packsDir);
            Assert.Equal("original", File.ReadAllText(gameFile));
        }

        [Fact]
        public void UnzipFiles_MissingBackupOrBackupWithoutTheFile_FailsNamingTheFile()
        {
            var backups = new KnownFilesBackup(backupDir);
            Assert.Contains("'RgB_World.~p'", Assert.ThrowsAny<Exception>(() => backups.UnzipFiles(Known("RgB_World.~p"), packsDir)).Message);
            // A zip named after the game file but lacking that entry must also fail, and neither
            // failure may leave a file in packs.
            File.Move(MakeZip("other.txt"), Path.Combine(backupDir, "Man_Audio.~h.zip"));
            backups = new KnownFilesBackup(backupDir);
            Assert.Contains("'Man_Audio.~h'", Assert.ThrowsAny<Exception>(() => backups.UnzipFiles(Known("Man_Audio.~h"), packsDir)).Message);
            Assert.Empty(Directory.GetFiles(packsDir));
        }

        [Theory]
        [InlineData("sub/dir/Man_Gfx.~p", "sub/dir/Man_Gfx.~p")]
        [InlineData("sub/dir/Man_Gfx.~p", "sub\\dir\\Man_Gfx.~p")]
        public void UnzipFilesByUniqueNames_WritesEntriesFlatUnderTheirNames(string entry, string listed)
        {
            // The decoy "other/Man_Gfx.~p" comes first and has the same file name, so the content
            // check proves that the full path was matched, not just the name. readme.txt must not
            // be extracted, and the existing "old" file must be overwritten.
            var zip = MakeZip("other/Man_Gfx.~p", entry, "readme.txt");
            File.WriteAllText(Path.Combine(packsDir, "Man_Gfx.~p"), "old");
            var files = new SiteInnerFileList(new[] { new SiteInnerFile(listed, SimpleHash.ComputeFromText("x", HashAlgorithmName.SHA1)) });
            ZipExtractor.UnzipFilesByUniqueNames(zip, files, packsDir, true);
            Assert.Equal(new[] { "Man_Gfx.~p" }, Directory.GetFiles(packsDir).Select(Path.GetFileName));
            Assert.Equal("content of " + entry, File.ReadAllText(Path.Combine(packsDir, "Man_Gfx.~p")));
        }

        [Fact]
        public void UnzipFilesByUniqueNames_PathNotInZipFails()
        {
            var zip = MakeZip("sub/Man_Gfx.~p");
            var files = new SiteInnerFileList(new[] { new SiteInnerFile("other/Man_Gfx.~p", SimpleHash.ComputeFromText("x", HashAlgorithmName.SHA1)) });
            Assert.Contains("other/Man_Gfx.~p", Assert.ThrowsAny<Exception>(() => ZipExtractor.UnzipFilesByUniqueNames(zip, files, packsDir, true)).Message);
        }

        [Fact]
        public void GetKnownFilesFromZipFile_FindsOnlyKnownNames()
        {
            // Entry names mix case, separators and folders. readme.txt, the unknown MyMod.~p, the
            // .bak suffix and the directory entry out.txt/ must all be left out.
            var zip = MakeZip("mod/data/man_gfx.~P", "RgB_World.~h", "mod\\Loc_enUS.~p", "readme.txt", "mod/MyMod.~p", "Man_Gfx.~p.bak", "out.txt/");
            var found = ZipExtractor.GetKnownFilesFromZipFile(zip);
            // Known names come back in the list's own spelling, not the zip's, and are sorted
            // ordinally so the comparison is stable.
            Assert.Equal(new[] { "Loc_enUS.~p", "Man_Gfx.~p", "RgB_World.~h" }, found.Select(x => x.FilenameOnly).OrderBy(x => x, StringComparer.Ordinal));
        }
    }
}
