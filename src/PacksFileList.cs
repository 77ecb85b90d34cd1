/*
 * A case-insensitive keyed list of packs files that rejects duplicate names instead of merging
 * them.
 */
using BrutalLegendModManager.Utilities;
using System;
using System.Collections.Generic;

namespace BrutalLegendModManager
{
    class PacksFileList : KeyedList<string, PacksFile>
    {
        internal PacksFileList(IEnumerable<PacksFile> collection) : base(collection, x => x.FilenameOnly, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Fail)
        {
        }
    }
}
