/*
 * Builds a WPF tree of mods from the folder path stored in each mod's zip data. The original
 * unmodded entry becomes a top-level node, every other mod becomes a leaf under directory nodes
 * that are created once per path and shared. Nodes are indexed by tree path and by download key.
 * Children are sorted and loaded into Items only after all mods are placed. Snapshots record
 * expanded and selected state by path so it can be restored on a rebuilt tree, and filters are
 * applied to the item collections of directory nodes.
 */
using BrutalLegendModManager.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace BrutalLegendModManager
{
  /// <summary>
  /// Class the builds a tree structure based on the folders paths of the mods.
  /// </summary>
  internal class SiteTree
  {
    /// <summary>
    /// Maps each mod's download key, case-insensitively, to its node, including the original mod's
    /// node.
    /// </summary>
    private readonly OrderedDictionary<string, SiteTreeViewItem> downloadKeyToItems = new OrderedDictionary<string, SiteTreeViewItem>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds directory and leaf nodes keyed by tree path, case-insensitively, so 'Mods' and 'mods'
    /// resolve to one directory node.
    /// </summary>
    private readonly KeyedList<string, SiteTreeViewItem> tree = new KeyedList<string, SiteTreeViewItem>(x => x.TreePath, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Top-level nodes in insertion order: the original mod, first-level directories, and mods
    /// whose Dir has no segments.
    /// </summary>
    internal List<SiteTreeViewItem> RootItems = new List<SiteTreeViewItem>();

    // Construction

    internal SiteTree(IEnumerable<SelectableMod> modCollection)
    {
      Ensure.ArgNotNull(modCollection, nameof(modCollection));

      // This scope contains builder routines for the contruction.

      string makeTreePath(string parent, string leaf)
      {
        // A null or blank parent means a top-level node, so the path is just the leaf name.
        if (string.IsNullOrWhiteSpace(parent))
        {
          return leaf;
        }
        else
        {
          return parent + "/" + leaf;
        }
      }

      // Helper for building the tree.
      void addItem(SiteTreeViewItem item, SiteTreeViewItem parent)
      {
        if (parent == null)
        {
          this.RootItems.Add(item);
        }
        else
        {
          parent.AddItem(item);
        }
      }

      SiteTreeViewItem itemOriginal = null;

      foreach (var mod in modCollection)
      {
        SiteTreeViewItem newItem;

        if (mod.IsOriginal)
        {
          if (itemOriginal != null)
            throw new Exception("The original item was defined twice.");

          newItem = new SiteTreeViewItem("(original)", mod, "(original)");

          itemOriginal = newItem;

          addItem(newItem, null);
        }
        else
        {
          var zipJson = mod.GetZipFile();
          // Empty segments are dropped, so '/Mods//Weapons/' gives 'Mods' and 'Weapons' and the
          // directory paths 'Mods' and 'Mods/Weapons'; a Dir with no segments puts the mod at the
          // root.
          var zipParts = zipJson.Dir.Split('/').Where(x => !string.IsNullOrEmpty(x)).ToArray();

          // The initial parent node of the chain of tree nodes.
          SiteTreeViewItem currentParent = null;

          // Build all the intermediate directory nodes.
          foreach (var pathPart in zipParts)
          {
            var treePath = makeTreePath(currentParent?.TreePath, pathPart);
            // Reuses a directory node made for an earlier mod with the same path prefix.
            var newDirItem = this.tree.ByKeyOrFallback(treePath, null);

            if (newDirItem == null)
            {
              newDirItem = new SiteTreeViewItem(treePath, null, pathPart);
              addItem(newDirItem, currentParent);
              this.tree.AddOrFail(newDirItem);
            }

            currentParent = newDirItem;
          }

          // Build the leaf node that has no children.
          {
            // The leaf path is the directory path plus the zip filename, e.g.
            // 'Mods/Weapons/axe.zip', while the header shows the display name.
            var treePath = makeTreePath(currentParent?.TreePath, zipJson.ZipFilename);
            newItem = new SiteTreeViewItem(treePath, mod, mod.DisplayName);
            addItem(newItem, currentParent);
          }
        }

        // Leaves and directories share one key space, so a zip path equal to a directory path or
        // to another zip path collides here.
        this.tree.AddOrFail(newItem);
        this.downloadKeyToItems.AddOrFail(mod.DownloadKey, newItem);
      }

      if (itemOriginal == null)
      {
        throw new Exception("The 'original' unmodded item was not found in the mod list.");
      }

      // Sorting after every mod is placed keeps the input order from deciding display order;
      // leaves are skipped inside SetItemsSourceIfNeeded.
      foreach (var item in this.tree)
      {
        item.SetItemsSourceIfNeeded();
      }
    }

    // Operations

    internal SiteTreeViewItem TryGetByDownloadKey(string downloadKey)
    {
      return this.downloadKeyToItems.ByKeyOrFallback(Ensure.ArgNotNull(downloadKey, nameof(downloadKey)), null);
    }

    internal SiteTreeViewItem TryGetByPath(string treePath)
    {
      return this.tree.ByKeyOrFallback(Ensure.ArgNotNull(treePath, nameof(treePath)), null);
    }

    internal SiteTreeSnapshot MakeSnapshot()
    {
      return new SiteTreeSnapshot(this.tree);
    }

    internal void UpdateFromSnapshot(SiteTreeSnapshot oldTree)
    {
      Ensure.ArgNotNull(oldTree, nameof(oldTree));

      foreach (var oldItem in oldTree)
      {
        // Matching by tree path rather than by reference carries state onto freshly built nodes;
        // paths that no longer exist are ignored.
        var newItem = TryGetByPath(oldItem.Item.TreePath);
        if (newItem != null)
        {
          if (newItem.IsExpanded != oldItem.IsExpanded) newItem.IsExpanded = oldItem.IsExpanded;
          if (newItem.IsSelected != oldItem.IsSelected) newItem.IsSelected = oldItem.IsSelected;
        }
      }
    }
  }

  internal class SiteTreeSnapshot : KeyedList<string, SiteTreeViewItemSnapshot>
  {
    /// <summary>
    /// Copies each node's state at construction, keyed case-insensitively by tree path, with
    /// duplicate paths passed to DuplicateKeyHandler.Fail.
    /// </summary>
    internal SiteTreeSnapshot(IEnumerable<SiteTreeViewItem> collection)
      : base(Ensure.ArgNotNull(collection, nameof(collection)).Select(x => new SiteTreeViewItemSnapshot(x)),
          x => x.Item.TreePath, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Fail)
    { }
  }

  internal class SiteTreeViewItem : TreeViewItem
  {
    internal string SortedKey { get; }
    internal string TreePath { get; }
    internal SelectableMod ModOrNull { get; }
    internal bool IsBeta { get; }

    internal bool IsLeaf => ModOrNull != null;

    /// <summary>
    /// Must only be edited by 'AddItem'.
    /// </summary>
    private readonly List<SiteTreeViewItem> sortedChildNodes;

    internal SiteTreeViewItem(string treePath, SelectableMod modOrNull, string header)
    {
      this.TreePath = Ensure.ArgNotNull(treePath, nameof(treePath));
      this.ModOrNull = modOrNull;
      this.Header = Ensure.ArgNotNull(header, nameof(header));

      this.IsBeta = (modOrNull == null) && HasBetaWithin(header);

      // The prefix orders siblings: 'a' for the original, 'b' for mod leaves, 'c' for directories,
      // so 'b:Mods/axe.zip' sorts before 'c:Mods/Old'; within a group siblings share the parent
      // prefix, so their names decide.
      var sortType = (modOrNull?.IsOriginal ?? false) ? "a" : this.IsLeaf ? "b" : "c";
      this.SortedKey = sortType + ":" + this.TreePath;

      // A leaf has no child list, so AddItem passes null to Ensure.ArgNotNull when asked to add
      // under a leaf.
      this.sortedChildNodes = this.IsLeaf ? null : new List<SiteTreeViewItem>();

      this.IsExpanded = true;
    }

    internal void AddItem(SiteTreeViewItem item)
    {
      Ensure.ArgNotNull(item, nameof(item));
      Ensure.ArgNotNull(this.sortedChildNodes, nameof(this.sortedChildNodes)).Add(item);
    }

    internal static int KeySorterComparison(SiteTreeViewItem x, SiteTreeViewItem y)
    {
      return string.Compare(x.SortedKey, y.SortedKey, StringComparison.OrdinalIgnoreCase);
    }

    internal void SetItemsSourceIfNeeded()
    {
      if ((this.ItemsSource == null) && !this.IsLeaf)
      {
        this.sortedChildNodes.Sort(KeySorterComparison);

        // Clearing first means a repeated call rebuilds the list instead of appending duplicates.
        this.Items.Clear();
        foreach (var item in this.sortedChildNodes)
        {
          this.Items.Add(item);
        }
      }
    }

    /// <summary>
    /// Iterates this item's decendents, and applies the filter to their items collection.
    /// Only directories will end up filtered, not leaf items. 
    /// </summary>
    internal bool SetFilterRecursively(Predicate<SiteTreeViewItem> filter)
    {
      if (this.IsLeaf)
        return false;

      // Items.Filter takes a Predicate<object>, so the typed filter is wrapped; a null filter
      // clears filtering.
      var wrappedFilter = (filter == null) ? null : new Predicate<object>(x => filter(x as SiteTreeViewItem));

      var queue = new Queue<SiteTreeViewItem>();
      queue.Enqueue(this);

      while (queue.Count > 0)
      {
        var items = queue.Dequeue().Items;
        if (items != null)
        {
          // Children are enqueued before the new filter replaces the old one, walking
          // breadth-first from this node.
          foreach (SiteTreeViewItem item in items)
          {
            queue.Enqueue(item);
          }
          items.Filter = wrappedFilter;
        }
      }

      return true;
    }

    private static bool HasBetaWithin(string value)
    {
      bool isLowerCaseLetter(char i) { return (i >= 'a' && i <= 'z'); }

      if (!string.IsNullOrWhiteSpace(value))
      {
        // Checks each case-insensitive 'beta' and accepts the first one not touching a lowercase
        // a-z letter: 'Old Beta' and 'mods_beta2' match, 'betamax' and 'alphaBeta' do not, and
        // 'BETAS' matches because an uppercase 'S' is not checked.
        for (int index = -1; (index = value.IndexOf("beta", index + 1,
          StringComparison.OrdinalIgnoreCase)) > -1;)
        {
          var charBefore = index - 1;
          var charAfter = index + "beta".Length;

          var letterBefore = charBefore >= 0 && isLowerCaseLetter(value[charBefore]);
          var letterAfter = charAfter < value.Length && isLowerCaseLetter(value[charAfter]);

          if (!letterBefore && !letterAfter)
          {
            return true;
          }
        }
      }

      return false;
    }

    internal void SelectAndBringIntoView()
    {
      this.IsSelected = true;
      this.BringIntoView();
    }
  }

  internal class SiteTreeViewItemSnapshot
  {
    internal SiteTreeViewItem Item { get; }
    internal bool IsExpanded { get; }
    internal bool IsSelected { get; }

    /// <summary>
    /// State is read once here; later changes to the node are not reflected.
    /// </summary>
    internal SiteTreeViewItemSnapshot(SiteTreeViewItem item)
    {
      this.Item = Ensure.ArgNotNull(item, nameof(item));
      this.IsExpanded = this.Item.IsExpanded;
      this.IsSelected = this.Item.IsSelected;
    }
  }
}
