using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrutalLegendModManager.Utilities;
using FluentFTP;

namespace BrutalLegendModManager.Ftp
{
    /// <summary>
    /// The folders and zip files of a server listing as tree nodes, keyed by full name ignoring
    /// case. The root has the empty full name.
    /// </summary>
    internal class FtpSiteTree
    {
        private readonly KeyedList<string, FtpTreeViewItem> nodes;

        internal FtpTreeViewItem Root { get; }

        private FtpSiteTree(FtpTreeViewItem root, IEnumerable<FtpTreeViewItem> folderAndZipNodes)
        {
            this.Root = root;
            // A case-only duplicate, such as "/Maps" beside "/maps", fails the build of the tree.
            this.nodes = new KeyedList<string, FtpTreeViewItem>(new[] { root }.Concat(folderAndZipNodes),
                x => x.FullName, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Fail);
        }

        /// <summary>
        /// Builds a node for the root, each folder and each ".zip" file; a ".txt" file with the
        /// same name beside a zip becomes its description item. With a client, descriptions are
        /// downloaded while building; with null, they are left for the caller.
        /// </summary>
        internal static async Task<FtpSiteTree> FromListItems(FtpListItem[] items, FtpClient descriptionsFtpOrNull)
        {
            Ensure.ArgNotNull(items, nameof(items));

            var files = items.Where(x => x.Type == FtpFileSystemObjectType.File).ToArray();
            // Both extensions have four characters, so the key is the full name without them.
            Func<FtpListItem, string> withoutExtension = x => x.FullName.Substring(0, x.FullName.Length - 4);
            var descriptions = new KeyedList<string, FtpListItem>(files.Where(x => HasExtension(x, ".txt")),
                withoutExtension, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Skip);

            var folderAndZipNodes = new List<FtpTreeViewItem>();
            foreach (var item in items)
            {
                if (item.Type == FtpFileSystemObjectType.Directory)
                {
                    folderAndZipNodes.Add(new FtpTreeViewItem(item));
                }
                else if (item.Type == FtpFileSystemObjectType.File && HasExtension(item, ".zip"))
                {
                    var zipNode = new FtpTreeViewItem(item);
                    var description = descriptions.ByKeyOrFallback(withoutExtension(item), null);
                    zipNode.SetDescriptionItem(description);
                    if (descriptionsFtpOrNull != null && description != null)
                    {
                        zipNode.SetDescription(Safe.UTF8.GetString(await descriptionsFtpOrNull.DownloadAsync(description.FullName, CancellationToken.None)));
                    }

                    folderAndZipNodes.Add(zipNode);
                }
            }

            var tree = new FtpSiteTree(new FtpTreeViewItem(null), folderAndZipNodes);

            // Parents are looked up only once every node exists, so the listing order does not matter.
            foreach (var node in folderAndZipNodes)
            {
                tree.nodes.ByKey(node.ParentFullName).AddItem(node);
            }

            foreach (var node in tree.nodes)
            {
                node.FinalizeItem();
            }

            return tree;
        }

        /// <summary>The zip file nodes.</summary>
        internal IReadOnlyList<FtpTreeViewItem> GetAllFiles()
        {
            return this.nodes.Where(x => !x.IsFolder).ToArray();
        }

        internal bool Contains(string fullName)
        {
            return this.nodes.ContainsKey(fullName);
        }

        internal FtpTreeViewItem TryGetByFullName(string fullName)
        {
            return this.nodes.ByKeyOrFallback(fullName, null);
        }

        private static bool HasExtension(FtpListItem item, string extension)
        {
            return string.Equals(Path.GetExtension(item.Name), extension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
