/*
 * A list of name-and-hash records keyed by file name with case ignored, so "A.pck" and "a.pck" are
 * the same key.
 */
using BrutalLegendModManager.Utilities;
using System;
using System.Collections.Generic;

namespace BrutalLegendModManager
{
    class FilenameAndShaList : KeyedList<string, IFilenameAndSha>
    {
        internal FilenameAndShaList(IEnumerable<IFilenameAndSha> collectionOrNull = null, DuplicateKeyHandler ifKeyExists = DuplicateKeyHandler.Fail) : base(x => x.FilenameOnly, StringComparer.OrdinalIgnoreCase)
        {
            // A null collection leaves the list empty. Duplicate names in a supplied collection
            // are handled per ifKeyExists, which fails by default.
            if (collectionOrNull != null)
            {
                this.AddRange(collectionOrNull, ifKeyExists);
            }
        }
    }
}
