/*
 * Describes one file inside a downloaded zip by its stored path and SHA-1, deriving the bare
 * filename the base class keeps, and gathers these per zip keyed by that filename ignoring case.
 */
using BrutalLegendModManager.Utilities;
using System;
using System.Collections.Generic;

namespace BrutalLegendModManager
{
    internal class SiteInnerFile : FilenameAndSha
    {
        internal string DirectPath { get; }

        /// <summary>
        /// The base call runs DetermineFilename before this body, so a blank path fails there
        /// before DirectPath is assigned.
        /// </summary>
        internal SiteInnerFile(string directPath, SimpleHash sha1) : base(DetermineFilename(directPath), sha1) { DirectPath = Ensure.ArgNotBlank(directPath, nameof(directPath)); }

        internal static string DetermineFilename(string directPath)
        {
            Ensure.ArgNotBlank(directPath, nameof(directPath));
            int forwardSlashPos = directPath.LastIndexOf("/");
            int backSlashPos = directPath.LastIndexOf("\\");
            // Cuts after the last slash of either kind, so "a/b\c.txt" gives "c.txt"; with no
            // slash both positions are -1 and the whole string is kept.
            return directPath.Substring(Math.Max(forwardSlashPos, backSlashPos) + 1);
        }
    }


    internal class SiteInnerFileList : KeyedList<string, SiteInnerFile>
    {
        internal SiteInnerFileList(IEnumerable<SiteInnerFile> collection) : base(collection, x => x.FilenameOnly, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Fail) { }
    }
}
