/*
 * A known file's name, size and SHA-1, checked on construction; only the name and hash feed the
 * filename and SHA interface.
 */
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
	internal class SiteKnownFile : IFilenameAndSha
	{
		public string FilenameOnly { get; }
		internal long Size { get; }
		public SimpleHash Sha1 { get; }

		internal SiteKnownFile(string filename, long size, SimpleHash sha1)
		{
			this.FilenameOnly = Ensure.ArgNotBlank(filename, nameof(filename));
			this.Size = size;
			this.Sha1 = Ensure.ArgNotNull(sha1, nameof(sha1));
		}

		public override string ToString() => this.FilenameOnly;
	}
}
