using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
    /// <summary>
    /// Backups of the game's own files, one zip per file in the backup folder, named after the
    /// file with ".zip" added and holding that file alone.
    /// </summary>
    class KnownFilesBackup
    {
        private const string ZipExtension = ".zip";
        private readonly string backupDir;

        /// <summary>
        /// The backup zips, keyed by the name of the game file that each holds, ignoring case.
        /// </summary>
        internal KeyedList<string, FileInfo> ZippedFiles { get; }

        internal KnownFilesBackup(string backupDir)
        {
            this.backupDir = Ensure.ArgNotBlank(backupDir, nameof(backupDir));
            this.ZippedFiles = new KeyedList<string, FileInfo>(
                new DirectoryInfo(backupDir).GetFiles("*" + ZipExtension).Where(x => x.Name.EndsWith(ZipExtension, StringComparison.OrdinalIgnoreCase)),
                x => Path.GetFileNameWithoutExtension(x.Name), StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Fail);
        }

        /// <summary>
        /// The zip is written under a temporary name and renamed when complete, so a failed
        /// backup leaves nothing that could be taken for a backup.
        /// </summary>
        internal void AddNew(FileInfo file)
        {
            Ensure.ArgNotNull(file, nameof(file));
            var zipPath = Path.Combine(this.backupDir, file.Name + ZipExtension);
            var tempPath = zipPath + ".tmp";
            try
            {
                using (var zip = ZipFile.Open(tempPath, ZipArchiveMode.Create))
                {
                    zip.CreateEntryFromFile(file.FullName, file.Name, CompressionLevel.Optimal);
                }
                File.Move(tempPath, zipPath);
            }
            catch
            {
                Safe.TryAction(() => File.Delete(tempPath));
                throw;
            }
            this.ZippedFiles.AddOrFail(new FileInfo(zipPath));
        }

        internal void UnzipFiles(MatchingKnownFileList files, string destDir)
        {
            Ensure.ArgNotNull(files, nameof(files));
            Ensure.ArgNotBlank(destDir, nameof(destDir));
            foreach (var file in files)
            {
                var zipFile = this.ZippedFiles.ByKeyOrFallback(file.FilenameOnly, null)
                    ?? throw new Exception("There is no backup of the game file '" + file.FilenameOnly + "'. You may need to run the Verify option within Steam to fix your Brütal Legend installation.");
                using (var zip = ZipFile.OpenRead(zipFile.FullName))
                {
                    var entry = zip.Entries.FirstOrDefault(x => string.Equals(x.Name, file.FilenameOnly, StringComparison.OrdinalIgnoreCase))
                        ?? throw new Exception("The backup of the game file '" + file.FilenameOnly + "' does not hold it. You may need to run the Verify option within Steam to fix your Brütal Legend installation.");
                    entry.ExtractToFile(Path.Combine(destDir, file.FilenameOnly), true);
                }
            }
        }
    }
}
