/*
 * Pairs a bare file name with its SHA-1 hash, so different file records can be keyed by name and
 * compared by hash in the same way.
 */
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
    interface IFilenameAndSha
    {
        string FilenameOnly { get; }
        SimpleHash Sha1 { get; }
    }

    class FilenameAndSha : IFilenameAndSha
    {
        public string FilenameOnly { get; }

        public SimpleHash Sha1 { get; }

        internal FilenameAndSha(string filenameOnly, SimpleHash sha1)
        {
            // Blank names and null hashes are rejected, so every instance has both.
            this.FilenameOnly = Ensure.ArgNotBlank(filenameOnly, nameof(filenameOnly));
            this.Sha1 = Ensure.ArgNotNull(sha1, nameof(sha1));
        }

        public override string ToString()
        {
            return this.FilenameOnly;
        }
    }
}
