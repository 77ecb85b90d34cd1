/*
 * Reads the game's packs folder and brings it in line with a chosen mod. The constructor validates
 * the folder listing through CheckFilesOnly, hashes each file with SHA-1 while reporting progress,
 * and derives a mod id from the resulting name and hash list. Install works from that snapshot.
 * GetFilesToFix compares it with the mod's intended files. The mod zip is fetched into the cache
 * only when some file cannot come from the known game files. Install then backs up known files it
 * will overwrite or delete, removes unwanted files, and extracts files from the backups and the
 * mod zip.
 */
using BrutalLegendModManager.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BrutalLegendModManager
{
    /// <summary>
    /// Represents a reading of the current game files.
    /// </summary>
    class PacksDirectoryReader
    {
        /// <summary>
        /// Derived from the names and hashes in FoundFiles, so two folders with the same contents
        /// get the same id.
        /// </summary>
        internal ModIdHash ModId { get; }

        /// <summary>
        /// the "packs" directory
        /// </summary>
        internal string PacksPath => this.BrutalDirs.PacksDir;
        internal BrutalDirectories BrutalDirs { get; }
        internal PacksFileList FoundFiles { get; }
        /// <summary>
        /// Taken from the listing alone, before any file contents are read.
        /// </summary>
        internal SimpleHash BasicInfoHash { get; }


        internal PacksDirectoryReader(BrutalDirectories brutalDirs, Action<FileStartingHashProgress> progress, CancellationToken? cancelToken)
        {
            this.BrutalDirs = Ensure.ArgNotNull(brutalDirs, nameof(brutalDirs));

            var filenameCheckOnly = CheckFilesOnly(this.BrutalDirs);
            this.BasicInfoHash = filenameCheckOnly.ListHash;
            var filenameArray = filenameCheckOnly.ToArray();
            var packsFiles = new PacksFile[filenameArray.Length];

            for (var i = 0; i < filenameArray.Length; i++)
            {
                // Cancellation is checked before each file, so a cancel stops between files rather
                // than inside a hash. Progress reports the index before that file is hashed, e.g.
                // 0 of 40 for the first file.
                cancelToken?.ThrowIfCancellationRequested();
                progress?.Invoke(new FileStartingHashProgress(i, filenameArray.Length));
                var x = filenameArray[i];
                packsFiles[i] = new PacksFile(x.Info, SimpleHash.ComputeFromFile(x.FullName, System.Security.Cryptography.HashAlgorithmName.SHA1));
            }
            this.FoundFiles = new PacksFileList(packsFiles);
            this.ModId = ModIdHash.FromFilenameAndShaCollection(this.FoundFiles);
        }

        /// <summary>
        /// Lists only top-level files and keeps those that are known game files or lack the System
        /// attribute, so a known file marked System is still kept. It throws if the folder is
        /// missing, if any known name is absent (matched by name only, ignoring case, with no hash
        /// check), or if any subfolder without the System attribute exists.
        /// </summary>
        internal static FileBasicInfoList CheckFilesOnly(BrutalDirectories brutalDirs)
        {
            Ensure.ArgNotNull(brutalDirs, nameof(brutalDirs));

            var path = brutalDirs.PacksDir;
            var dirInfo = new DirectoryInfo(path);
            FileInfo[] files;
            try
            {
                files = dirInfo.GetFiles();
            }
            catch (DirectoryNotFoundException ex)
            {
                throw new Exception("The Brütal Legend packs folder could not be found. You may need to update the app settings to re-point to where your Steam folder is located, or you may need to run the Verify option within Steam to fix your Brütal Legend installation. Error message: " + ExceptionHelpers.BestMessage(ex), ex);
            }

            var knownFiles = AllKnownFilesList.Instance;

            var filesAsDictionary = files.Where(x => knownFiles.ContainsKey(x.Name) || IsNormalFile(x)).ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);

            // Each of the files we know about should be there.
            var firstMissing = knownFiles.FirstOrDefault(x => !filesAsDictionary.ContainsKey(x.FilenameOnly));
            if (firstMissing != null)
            {
                throw new Exception("The required file '" + firstMissing.FilenameOnly + "' was not found within the Brütal Legend packs folder ('" + path + "'). You may need to update the app settings to re-point to where your Steam folder is located, or you may need to run the Verify option within Steam to fix your Brütal Legend installation.");
            }

            // If there's a subfolder...
            var firstSubDir = dirInfo.GetDirectories().FirstOrDefault(IsNormalFile);
            if (firstSubDir != null)
            {
                throw new Exception("The folder '" + firstSubDir.Name + "' was found within the specified Brütal Legend packs folder ('" + path + "'). The packs folder should not have any subfolders.");
            }

            return new FileBasicInfoList(filesAsDictionary.Values);
        }

        static bool IsNormalFile(FileSystemInfo fsi)
        {
            // True unless the System attribute is set; hidden or read-only entries still count as
            // normal.
            return (fsi.Attributes & FileAttributes.System) != FileAttributes.System;
        }

        static string InvarString(long input)
        {
            return input.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        static string MegabyteString(long input)
        {
            // Integer division truncates: 3,670,016 bytes shows as 3MB, and anything under 1MB
            // shows as 0MB.
            return InvarString(input / 1024 / 1024) + "MB";
        }

        /// <summary>
        /// Brings the packs folder from the FoundFiles snapshot to the mod's intended set. Every
        /// filesystem change happens after the download and the backups, so a failed or cancelled
        /// download leaves the packs folder as it was.
        /// </summary>
        internal async Task Install(SelectableMod modInfo, ModFilesRepository modsCache, KnownFilesBackup knownBackups, string modsBaseUrl, CancellationToken cancelToken, IProgress<string> progress)
        {
            Ensure.ArgNotNull(modInfo, nameof(modInfo));
            Ensure.ArgNotNull(modsCache, nameof(modsCache));
            Ensure.ArgNotNull(knownBackups, nameof(knownBackups));
            Ensure.ArgNotBlank(modsBaseUrl, nameof(modsBaseUrl));
            Ensure.ArgNotNull(progress, nameof(progress));

            progress.Report("Checking for changes...");

            // Get current files
            GetFilesToFix(modInfo, this.FoundFiles, out var knownFilesToPutIn, out var modFilesToPutIn, out var filesToRemove);

            cancelToken.ThrowIfCancellationRequested();

            FileInfo modZipSource = null;
            // The mod zip is needed only for files that no matching known game file can supply.
            if (modFilesToPutIn.Count > 0)
            {
                // For the original, this shouldn't be possible
                if (modInfo.IsOriginal) { throw new Exception("The original game should not have any modded files to add."); }

                // A cached zip skips the download entirely.
                modZipSource = modsCache.GetCachedZipOrNull(modInfo);

                // If zip not retrieved, retrieve it
                if (modZipSource == null)
                {
                    progress.Report("Downloading mod...");
                    var actualZip = modInfo.GetZipFile();
                    var expectedSize = actualZip.Info.Size;

                    var zipUri = actualZip.MakeUri(modsBaseUrl);
                    var zipDest = modsCache.GetFullFilenameForNewZipFile(modInfo);

                    cancelToken.ThrowIfCancellationRequested();
                    // Removes any leftover file at the destination before a fresh one is created.
                    File.Delete(zipDest);
                    try
                    {
                        using (var zipFs = new FileStream(zipDest, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                        {
                            // A size of 0 or less means the size is unknown, and progress then
                            // shows only the bytes read. Example: 5,242,880 of 10,485,760 bytes
                            // reads "Downloading mod... 5MB of 10MB (50%)".
                            var expectedTotal = expectedSize > 0 ? MegabyteString(expectedSize) : string.Empty;
                            // The percent uses integer math. Once more bytes arrive than expected,
                            // the total and percent are dropped, so the display never shows more
                            // than 100%.
                            string MakeExpectedString(long bytesRead) => expectedSize > 0 && bytesRead <= expectedSize ? "Downloading mod... " + MegabyteString(bytesRead) + " of " + expectedTotal + " (" + InvarString((bytesRead * 100) / expectedSize) + "%)" : "Downloading mod... " + MegabyteString(bytesRead);
                            // Progress<T> posts its callback to the synchronization context
                            // captured here, so the string reporter runs on that context rather
                            // than on the download thread.
                            var actualProgress = new Progress<long>(x => progress?.Report(MakeExpectedString(x)));

                            await SiteReader.DownloadFile(zipUri, zipFs, cancelToken, actualProgress);
                            zipFs.Flush();
                        }
                    }
                    catch
                    {
                        // Any failure or cancellation during the download deletes the partial zip.
                        // A failed delete is swallowed, and the original exception is rethrown.
                        Safe.TryAction(() => File.Delete(zipDest));
                        throw;
                    }

                    cancelToken.ThrowIfCancellationRequested();
                    progress.Report("Verifying download...");

                    // The new zip is picked up through the same cache lookup as an existing one,
                    // after Refresh, rather than used straight from zipDest.
                    modsCache.Refresh();
                    modZipSource = modsCache.GetCachedZipOrFail(modInfo);
                }
            }

            cancelToken.ThrowIfCancellationRequested();

            // Modify files as needed
            progress.Report("Installing...");

            var allKnownFiles = AllKnownFilesList.Instance;

            // Backup any files which need it
            foreach (var f in modFilesToPutIn.Where(x => allKnownFiles.ContainsKey(x.FilenameOnly) && !knownBackups.ZippedFiles.ContainsKey(x.FilenameOnly)).ToArray())
            {
                // Add backup
                knownBackups.AddNew(new FileInfo(Path.Combine(this.PacksPath, f.FilenameOnly)));
            }

            // Known game files that the mod leaves out are removed below, so they are backed up too
            foreach (var f in filesToRemove.Where(x => allKnownFiles.ContainsKey(x.FilenameOnly) && !knownBackups.ZippedFiles.ContainsKey(x.FilenameOnly)).ToArray())
            {
                knownBackups.AddNew(f.FullFile);
            }

            cancelToken.ThrowIfCancellationRequested();

            // Remove files which do not belong
            foreach (var f in filesToRemove)
            {
                // Deletion happens only after every backup above has been made.
                File.Delete(f.FullFile.FullName);
            }

            if (knownFilesToPutIn.Count > 0)
            {
                // Known files are restored from the backup archive, not from the mod zip.
                knownBackups.UnzipFiles(knownFilesToPutIn, this.PacksPath);
            }

            if (modFilesToPutIn.Count > 0)
            {
                ZipExtractor.UnzipFilesByUniqueNames(modZipSource.FullName, modFilesToPutIn, this.PacksPath, true);
            }
        }

        /// <summary>
        /// Splits the mismatched intended files by source. For example, if the mod wants a.pck with
        /// hash H1, disk has H2, and the known list has H1, the file is restored from backup. If
        /// the known hash also differs, the file comes from the mod zip. An intended file already
        /// on disk with a matching hash is left alone.
        /// </summary>
        static void GetFilesToFix(SelectableMod modInfo, PacksFileList existingFiles, out MatchingKnownFileList knownFilesToPutIn, out SiteInnerFileList modFilesToPutIn, out PacksFileList filesToRemove)
        {
            Ensure.ArgNotNull(modInfo, nameof(modInfo));
            Ensure.ArgNotNull(existingFiles, nameof(existingFiles));

            var allKnownFiles = AllKnownFilesList.Instance;
            var intendedFiles = modInfo.IntendedPacksDir;

            // Files which the mod want, and which we do not match
            var mismatchingIntendedFiles = intendedFiles
                .Select(x => (intended: x, actual: existingFiles.ByKeyOrFallback(x.FilenameOnly, null)))
                .Where(x => x.actual == null || !x.actual.Sha1.IsSameHash(x.intended.Sha1))
                .Select(x => x.intended)
                .ToArray();

            var knownSources = new List<SiteKnownFile>();
            var unknownSources = new List<SiteInnerFile>();
            foreach (var wanted in mismatchingIntendedFiles)
            {
                var knownMatch = allKnownFiles.ByKeyOrFallback(wanted.FilenameOnly, null);
                if (knownMatch != null && knownMatch.Sha1.IsSameHash(wanted.Sha1))
                {
                    // The known file matches; use it
                    knownSources.Add(knownMatch);
                }
                else
                {
                    unknownSources.Add(modInfo.GetZipFile().Info.InnerFiles.ByKey(wanted.FilenameOnly));
                }
            }

            knownFilesToPutIn = new MatchingKnownFileList(knownSources);
            modFilesToPutIn = new SiteInnerFileList(unknownSources);

            // Only names are compared here. An existing file named in the intended set is never
            // deleted, even with a wrong hash; it is overwritten by the restore or extract steps
            // instead.
            filesToRemove = new PacksFileList(existingFiles.Where(x => !intendedFiles.ContainsKey(x.FilenameOnly)));
        }
    }
}
