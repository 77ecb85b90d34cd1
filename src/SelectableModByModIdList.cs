/*
 * Indexes mods by ModId short hash, ignoring case, and passes DuplicateKeyHandler.Skip.
 */
using System;
using System.Collections.Generic;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
	internal class SelectableModByModIdList : KeyedList<string, SelectableMod>
	{
		internal SelectableModByModIdList(IEnumerable<SelectableMod> collection)
			: base(collection, x => x.ModId.ShortHash, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Skip)
		{
		}
	}
}
