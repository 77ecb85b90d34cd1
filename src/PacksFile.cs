/*
 * One file found in the packs folder, with its FileInfo kept for later backup or deletion and its
 * SHA-1 hash. The key name is read from the FileInfo, so the two cannot differ.
 */
using System.IO;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
    class PacksFile : IFilenameAndSha
    {
        internal FileInfo FullFile { get; }

        public string FilenameOnly { get; }

        public SimpleHash Sha1 { get; }

        internal PacksFile(FileInfo fullFile, SimpleHash sha1)
        {
            this.FullFile = Ensure.ArgNotNull(fullFile, nameof(fullFile));
            this.FilenameOnly = this.FullFile.Name;
            this.Sha1 = Ensure.ArgNotNull(sha1, nameof(sha1));
        }
    }
}
