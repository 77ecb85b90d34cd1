/*
 * Records an FtpTreeViewItem together with its expanded and selected flags as they were when the
 * snapshot was constructed.
 */
using BrutalLegendModManager.Utilities;


namespace BrutalLegendModManager.Ftp
{
	class FtpTreeViewItemSnapshot
	{
		internal FtpTreeViewItem Item { get; }
		internal bool IsExpanded { get; }
		internal bool IsSelected { get; }


		internal FtpTreeViewItemSnapshot( FtpTreeViewItem item )
		{
			this.Item = Ensure.ArgNotNull(item, nameof(item));
			this.IsExpanded = this.Item.IsExpanded;
			this.IsSelected = this.Item.IsSelected;
		}
	}
}
