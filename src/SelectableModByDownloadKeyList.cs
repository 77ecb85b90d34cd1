/*
 * Indexes mods by download key, ignoring case, and passes DuplicateKeyHandler.Fail.
 */
using System;
using System.Collections.Generic;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
	internal class SelectableModByDownloadKeyList : KeyedList<string, SelectableMod>
	{
		internal SelectableModByDownloadKeyList(IEnumerable<SelectableMod> collection)
			: base(collection, x => x.DownloadKey, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Fail)
		{
		}
	}
}
