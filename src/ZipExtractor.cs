/*
 * Reads mod zip archives in two ways: it extracts listed entries flat into a folder, and it
 * matches entry file names against the known game file list. Each method opens the zip only for
 * the length of the call.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
    static class ZipExtractor
    {
        /// <summary>
        /// Writes each wanted file, found in the zip by its path, into destDir under its file name
        /// alone, so nested entries land flat.
        /// </summary>
        internal static void UnzipFilesByUniqueNames(string zipPath, SiteInnerFileList files, string destDir, bool overwrite)
        {
            Ensure.ArgNotBlank(zipPath, nameof(zipPath));
            Ensure.ArgNotNull(files, nameof(files));
            Ensure.ArgNotBlank(destDir, nameof(destDir));
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                foreach (var file in files)
                {
                    // Both paths are compared after backslashes become slashes and case is
                    // ignored, so a listed "sub\dir\Man_Gfx.~p" finds entry "sub/dir/Man_Gfx.~p";
                    // an entry with the same file name in another folder does not match.
                    var entry = zip.Entries.FirstOrDefault(x => string.Equals(NormalizePath(x.FullName), NormalizePath(file.DirectPath), StringComparison.OrdinalIgnoreCase))
                        ?? throw new Exception("The file '" + file.DirectPath + "' was not found in the mod's zip file.");
                    entry.ExtractToFile(Path.Combine(destDir, file.FilenameOnly), overwrite);
                }
            }
        }

        internal static MatchingKnownFileList GetKnownFilesFromZipFile(string zipPath)
        {
            Ensure.ArgNotBlank(zipPath, nameof(zipPath));
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                var names = zip.Entries.Select(x => SiteInnerFile.DetermineFilename(x.FullName)).ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Keeps only the known files whose name appears among the entries' file names;
                // entries that are not known files are dropped.
                return new MatchingKnownFileList(AllKnownFilesList.Instance.Where(x => names.Contains(x.FilenameOnly)));
            }
        }

        private static string NormalizePath(string path) => path.Replace('\\', '/');
    }
}
