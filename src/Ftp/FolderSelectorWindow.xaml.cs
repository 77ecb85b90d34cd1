using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager.Ftp
{
    /// <summary>
    /// Lets the user pick a folder of the tree, the root included. The tree's nodes already sit in
    /// another TreeView, so this window shows plain items that point at them through Tag.
    /// </summary>
    public partial class FolderSelectorWindow : Window
    {
        private FtpTreeViewItem chosenFolder;

        private FolderSelectorWindow(Window owner, FtpSiteTree tree)
        {
            this.InitializeComponent();
            this.Owner = owner;

            Ensure.ArgNotNull(tree, nameof(tree));
            this.TvFolders.Items.Add(MirrorFolder(tree.Root));
        }

        /// <summary>
        /// Returns the chosen folder's node from the tree, or null on Cancel.
        /// </summary>
        internal static Task<FtpTreeViewItem> ChooseFolderOrNull(Window owner, FtpSiteTree tree)
        {
            var window = new FolderSelectorWindow(owner, tree);
            return Task.FromResult(window.ShowDialog() == true ? window.chosenFolder : null);
        }

        private static TreeViewItem MirrorFolder(FtpTreeViewItem folder)
        {
            var mirror = new TreeViewItem() { Header = folder.Header, Tag = folder, IsExpanded = true };
            // FinalizeItem sets a folder's ItemsSource to its sorted subfolders.
            foreach (var subfolder in folder.ItemsSource.OfType<FtpTreeViewItem>())
            {
                mirror.Items.Add(MirrorFolder(subfolder));
            }

            return mirror;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.chosenFolder = (this.TvFolders.SelectedItem as TreeViewItem)?.Tag as FtpTreeViewItem;
            if (this.chosenFolder == null)
            {
                MessageBox.Show(this, "Please select a folder.", "Folder", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            this.DialogResult = true;
        }
    }
}
