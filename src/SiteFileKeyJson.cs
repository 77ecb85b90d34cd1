/*
 * Immutable record of one entry from the listing's keys object: the zip's size, modification time
 * and SHA-1 hash, plus the hashes of the files inside it. The key name is checked as non-blank and
 * the hash and inner list as non-null when it is built.
 */
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
    internal class SiteFileKeyJson
    {
        internal string Key { get; }
        internal long Size { get; }
        internal long ModTime { get; }
        internal SimpleHash ZipHash { get; }
        internal SiteInnerFileList InnerFiles { get; }

        internal SiteFileKeyJson(string key, long size, long modTime, SimpleHash zipHash, SiteInnerFileList innerFiles)
        {
            Key = Ensure.ArgNotBlank(key, nameof(key));
            Size = size;
            ModTime = modTime;
            ZipHash = Ensure.ArgNotNull(zipHash, nameof(zipHash));
            InnerFiles = Ensure.ArgNotNull(innerFiles, nameof(innerFiles));
        }

        public override string ToString() => Key;
    }
}
