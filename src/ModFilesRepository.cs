using BrutalLegendModManager.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrutalLegendModManager
{
    /// <summary>
    /// Tracks the mod packages in the cache directory by short hash, validates them against the
    /// expected size and hash, and prunes old files before a new download.
    /// </summary>
    internal class ModFilesRepository
    {
        // Everything is local file paths
        private const string ModZipFilenamePrefix = "bl-mod-";

        private readonly MainSettings settings;
        /// <summary>
        /// Keys compare case-insensitively; two cache files whose short hashes differ only in case
        /// would make ToDictionary throw.
        /// </summary>
        private Dictionary<string, CachedModFile> shortHashToFile;
        private readonly SelectableModByModIdList allMods;

        internal ModFilesRepository(MainSettings allSettings, SelectableModByModIdList modList)
        {
            allMods = modList.ArgNotNull(nameof(modList));
            settings = allSettings.ArgNotNull(nameof(allSettings));
            Refresh();
        }

        internal void Refresh()
        {
            DirectoryInfo cacheDir = new DirectoryInfo(settings.ModsCacheDir);
            // Only files starting with the prefix are picked up, so other files in the cache
            // directory are never counted or deleted.
            shortHashToFile = cacheDir.GetFiles(ModZipFilenamePrefix + "*")
                .Select(x => new CachedModFile(x)).ToDictionary(x => x.ShortHash, StringComparer.OrdinalIgnoreCase);
        }

        private string GetFullModCacheZipFilePath(SelectableMod modInfo)
        {
            modInfo.ArgNotNull(nameof(modInfo));
            return Path.Combine(settings.ModsCacheDir, ModZipFilenamePrefix + modInfo.ModId.ShortHash + ".blmodsz");
        }

        internal FileInfo GetCachedZipOrFail(SelectableMod modInfo)
        {
            string reason = GetReasonForMissingCachedZip(modInfo, out FileInfo validZip);
            if (reason != null)
                throw new Exception(reason);
            return validZip.ArgNotNull(nameof(validZip));
        }

        internal FileInfo GetCachedZipOrNull(SelectableMod modInfo)
        {
            return GetReasonForMissingCachedZip(modInfo, out FileInfo validZip) != null ? null : validZip;
        }

        /// <summary>
        /// Returns null with validZip set when the cached file is usable; otherwise returns a
        /// message and validZip stays null.
        /// </summary>
        private string GetReasonForMissingCachedZip(SelectableMod modInfo, out FileInfo validZip)
        {
            modInfo.ArgNotNull(nameof(modInfo));
            validZip = null;
            if (modInfo.IsOriginal)
                return "Unable to retrieve a cached version of the original game.";
            FileInfo fileInfo = new FileInfo(GetFullModCacheZipFilePath(modInfo));
            if (!fileInfo.Exists)
                return "The cache file does not exist.";
            SiteFileKeyJson file = modInfo.GetZipFile().Info;
            // The size is checked before the hash so a truncated or oversized file is rejected
            // without reading it all.
            if (file.Size != fileInfo.Length)
                return "The cache file size does not match what the website indicates it should be.";
            if (!file.ZipHash.IsSameHash(SimpleHash.ComputeFromFile(fileInfo.FullName, file.ZipHash.Algorithm)))
                return "The cache file's hash does not match what the website indicates it should be.";

            validZip = fileInfo;
            return null;
        }

        /// <summary>
        /// Prunes first so the returned path has room in the cache for the incoming file.
        /// </summary>
        internal string GetFullFilenameForNewZipFile(SelectableMod modInfo)
        {
            modInfo.ArgNotNull(nameof(modInfo));
            PruneIfNeeded(modInfo);
            return GetFullModCacheZipFilePath(modInfo);
        }

        private void PruneIfNeeded(SelectableMod modInfo)
        {
            modInfo.ArgNotNull(nameof(modInfo));

            long maxKeepMb = settings.MaxCacheMb;
            // We'll save enough room for this new download.
            var maxLeaveOpenBytes = Math.Max(0, (maxKeepMb * 1024 * 1024) - (modInfo.ZipFileOrNull?.Info.Size ?? 0));

            // A negative value disables cache pruning
            if (maxKeepMb < 0)
                return;
            // If we're already doing OK regarding cache size, stop there.
            if (shortHashToFile.Count <= 0)
                return;
            // The cache is within bounds when the current total plus the new file fits in the
            // limit. For example, a 100 MB limit and a 30 MB download leave 70 MB for existing
            // files.
            if (shortHashToFile.Sum(x => x.Value.FileSize) <= maxLeaveOpenBytes)
                return;

            // Begin trimming. Start with mods the site no longer lists, then those which have not
            // been accessed in a long while.
            // The file sizes stuff is so that if 2 mods haven't been accessed lately
            // (possible, if the user downloaded OLD mods), and removing the bigger one is enough, then doing that.
            List<CachedModFile> cachedToRemove = shortHashToFile.Values
                .OrderBy(x => allMods.ContainsKey(x.ShortHash) ? 1 : 0)
                .ThenBy(x => x.Info.LastAccessTimeUtc)
                .ThenByDescending(x => x.FileSize)
                .ThenBy(x => x.Info.Name, StringComparer.OrdinalIgnoreCase)
                .Reverse()
                .ToList();
            // Walks from the end of the list, so the files that sort last after the reversal are
            // tried first; each removal makes the reverse loop's RemoveAt leave earlier indexes
            // valid.
            for (int i = cachedToRemove.Count - 1; i >= 0; i--)
            {
                var toRemove = cachedToRemove[i];
                // A failed delete leaves the entry in the list, so its size still counts and the
                // loop moves on to the next file.
                if (Safe.TryAction(() => toRemove.Info.Delete()) == null)
                {
                    cachedToRemove.RemoveAt(i);
                    if (cachedToRemove.Sum(x => x.FileSize) <= maxLeaveOpenBytes)
                        break;
                }
            }

            // Rebuilt from disk because some files may not have been deleted.
            Refresh();

            // Still over the limit after every deletable file was tried; the download should not
            // proceed.
            if (shortHashToFile.Sum(x => x.Value.FileSize) > maxLeaveOpenBytes)
                throw new Exception("Unable to trim the mods cache directory sufficiently. You may need to remove some files manually.");
        }

        private class CachedModFile
        {
            internal string ShortHash { get; }
            internal long FileSize { get; }
            internal FileInfo Info { get; }

            internal CachedModFile(FileInfo file)
            {
                Info = file.ArgNotNull(nameof(file));
                FileSize = Info.GetLengthOrFallback(0);
                // bl-mod-|SHORTHASH|.blmodsz
                ShortHash = Path.GetFileNameWithoutExtension(Info.Name).Substring(ModZipFilenamePrefix.Length);
            }
        }
    }
}
