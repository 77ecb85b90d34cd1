/*
 * Wraps one FluentFTP listing entry as a WPF tree node, or acts as the root when the entry is
 * null. The parent's AddItem sends each child into a folder list or a file list and links the
 * child back to it. After all children are added, FinalizeItem sorts both lists and binds only the
 * folder list as ItemsSource, so files appear through SortedFiles rather than as tree nodes.
 * Description state is set separately through SetDescriptionItem and SetDescription.
 */
using FluentFTP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using BrutalLegendModManager.Utilities;


namespace BrutalLegendModManager.Ftp
{
	class FtpTreeViewItem : TreeViewItem
	{
		internal string SortedKey { get; }
		internal string FullName { get; }
		internal string ParentFullName { get; }
		/// <summary>
		/// Set only by the parent's AddItem.
		/// </summary>
		internal FtpTreeViewItem ParentFolderOrNull { get; private set; }
		internal FtpListItem MainItemOrNull { get; }
		internal FtpListItem DescriptionItemOrNull { get; private set; }
		/// <summary>
		/// Becomes true once SetDescription runs, even when the description passed is null.
		/// </summary>
		internal bool DescriptionChecked { get; private set; }
		internal string Description { get; private set; }
		/// <summary>
		/// A null main item (the root) counts as a folder.
		/// </summary>
		internal bool IsFolder => ( this.MainItemOrNull?.Type ?? FtpFileSystemObjectType.Directory ) == FtpFileSystemObjectType.Directory;
		internal bool IsRoot => this.MainItemOrNull == null;


		private readonly List<FtpTreeViewItem> sortedFolderNodes;
		private readonly List<FtpTreeViewItem> sortedFileNodes;
		private readonly string nameWithoutExtension;


		internal FtpTreeViewItem(FtpListItem mainItemOrNull)
		{
			this.MainItemOrNull = mainItemOrNull;
			// Folders keep their whole name, so "v1.2" stays as it is, while files lose only the
			// last extension, so "a.tar.gz" becomes "a.tar".
			this.nameWithoutExtension = this.IsRoot ? null : ( this.IsFolder ? mainItemOrNull.Name : Path.GetFileNameWithoutExtension(mainItemOrNull.Name) );
			this.Header = this.IsRoot ? "Root" : this.nameWithoutExtension;
			this.FullName = mainItemOrNull?.FullName ?? string.Empty;
			this.ParentFullName = this.IsRoot ? null : GetParentFullName(mainItemOrNull);
			// Folders and files go into separate lists, so within each list the prefix is the same
			// and the order comes from the full name.
			this.SortedKey = ( this.IsFolder ? "a:" : "b:" ) + this.FullName;
			// Files get no child lists, so calling AddItem on a file reaches the addTo null check
			// instead of adding anything.
			this.sortedFolderNodes = this.IsFolder ? new List<FtpTreeViewItem>() : null;
			this.sortedFileNodes = this.IsFolder ? new List<FtpTreeViewItem>() : null;
			// This item is always expanded.
			this.IsExpanded = true;
		}


		internal FtpTreeViewItem ParentFolderOrFail()
		{
			return this.ParentFolderOrNull ?? throw new Exception("The entry did not have a parent folder.");
		}


		internal FtpListItem MainItemOrFail()
		{
			return this.MainItemOrNull ?? throw new Exception("The entry did not have a main item.");
		}


		/// <summary>Adds a child tree view item to this item.</summary>
		internal void AddItem( FtpTreeViewItem item )
		{
			Ensure.ArgNotNull(item, nameof(item));

			// An item can have only one parent, and its parent link is set only after it has been
			// added to a list.
			if (item.ParentFolderOrNull != null)
				throw new Exception("Item already has parent.");

			var addTo = item.IsFolder ? this.sortedFolderNodes : this.sortedFileNodes;
			Ensure.ArgNotNull(addTo, nameof(addTo)).Add(item);
			item.ParentFolderOrNull = this;
		}


		internal string FolderNameOnly()
		{
			if (this.IsRoot)
				throw new Exception("The root folder doesn't have a name.");
			if (!this.IsFolder)
				throw new Exception("The folder name can't be determined because the entry is a file.");
			return this.nameWithoutExtension;
		}


		internal string FilenameWithoutExtension()
		{
			if (this.IsFolder)
				throw new Exception("The filename can't be determined because the entry is a folder.");
			return this.nameWithoutExtension;
		}


		internal void SetDescriptionItem( FtpListItem descriptionItem )
		{
			this.DescriptionItemOrNull = descriptionItem;
		}


		internal void SetDescription( string description )
		{
			this.Description = description;
			this.DescriptionChecked = true;
		}


		internal bool HasChildren()
		{
			// For a file both lists are null, so both comparisons are false and the method returns
			// false.
			return ( this.sortedFileNodes?.Count > 0 ) || ( this.sortedFolderNodes?.Count > 0 );
		}


		internal string AddFilenameToDirectory( string filename )
		{
			Ensure.ArgNotBlank(filename, nameof(filename));
			if (!this.IsFolder)
				throw new Exception("Unable to add a filename to a non-folder.");
			// Folder "/mods" with " a.txt " gives "/mods/a.txt", and the root, whose FullName is
			// empty, gives "/a.txt".
			return this.FullName + "/" + filename.Trim();
		}


		internal void SelectThisItem()
		{
			this.IsSelected = true;
		}


		/// <summary>Finalizes after all items have been added. If this is a sortable folder then the contents will be sorted.</summary>
		internal void FinalizeItem()
		{
			this.sortedFolderNodes?.Sort(( FtpTreeViewItem x, FtpTreeViewItem y ) => { return string.Compare(x.SortedKey, y.SortedKey, StringComparison.OrdinalIgnoreCase); });
			// ItemsSource is bound only while it is still null, so a second call re-sorts the same
			// list but does not rebind it.
			this.sortedFileNodes?.Sort(( FtpTreeViewItem x, FtpTreeViewItem y ) => { return string.Compare(x.SortedKey, y.SortedKey, StringComparison.OrdinalIgnoreCase); });
			// Add all the folders in the order sorted.
			if (this.ItemsSource == null && this.IsFolder)
				this.ItemsSource = this.sortedFolderNodes;
		}


		/// <summary>
		/// Null for files.
		/// </summary>
		internal IReadOnlyList<FtpTreeViewItem> SortedFiles => this.sortedFileNodes;


		private static string GetParentFullName( FtpListItem item )
		{
			Ensure.ArgNotNull(item, nameof(item));
			// Name "b.pak" with FullName "/mods/b.pak" gives "/mods", and "/b.pak" gives "", which
			// matches the root's empty FullName. If the full name ends with neither separator plus
			// the name, the method throws.
			var itemNamePartSlash = "/" + item.Name;
			var itemNamePartBackslash = "\\" + item.Name;
			var itemFullName = item.FullName;

			if (itemFullName.EndsWith(itemNamePartSlash, StringComparison.OrdinalIgnoreCase))
				return itemFullName.Substring(0, itemFullName.Length - itemNamePartSlash.Length);

			if (itemFullName.EndsWith(itemNamePartBackslash, StringComparison.OrdinalIgnoreCase))
				return itemFullName.Substring(0, itemFullName.Length - itemNamePartBackslash.Length);

			throw new Exception("Unable to retrieve parent. Name: '" + item.Name + "' Full name: '" + item.FullName + "'");
		}
	}
}
