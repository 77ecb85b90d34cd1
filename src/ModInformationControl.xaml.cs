/*
 * Shows the ID, name, URL and description of one mod, or placeholder text for an installed mod
 * whose ID matches no known mod. The two buttons only raise events, leaving the action to the
 * owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
	public partial class ModInformationControl : UserControl
	{
		internal SelectableMod ModInfoOrNull { get; private set; }
		internal string TreePathOrNull { get; private set; }

		public ModInformationControl()
		{
			InitializeComponent();

			// Both buttons start hidden; nothing here shows them again.
			this.BtnShowInTree.Visibility = Visibility.Hidden;
			this.BtnLaunch.Visibility = Visibility.Hidden;
		}

		internal void PopulateUnknownMod(ModIdHash modId)
		{
			Ensure.ArgNotNull(modId, nameof(modId));
			// Both are cleared so that handlers of the events below can see no known mod is shown.
			this.ModInfoOrNull = null;
			this.TreePathOrNull = null;
			this.TxtModId.Text = modId.ShortHash;
			this.TxtName.Text = "???";
			this.TxtUrl.Text = "???";
			this.TxtDesc.Text = "You currently have an unrecognized mod installed.";
		}

		internal void PopulateModInfo(SelectableMod modInfo, string treePathOrNull, bool showLocation, string modsBaseUrl)
		{
			this.ModInfoOrNull = Ensure.ArgNotNull(modInfo, nameof(modInfo));
			this.TreePathOrNull = treePathOrNull;
			this.TxtModId.Text = modInfo.ModId.ShortHash;
			// The original game has no zip file, so GetZipFile is called only when IsOriginal is
			// false; for the original it would fail.
			this.TxtName.Text = showLocation && !modInfo.IsOriginal ? $"{modInfo.DisplayName}  --  /Mods{modInfo.GetZipFile().Dir}" : modInfo.DisplayName;
			this.TxtUrl.Text = modInfo.IsOriginal ? string.Empty : modInfo.GetZipFile().MakeUri(modsBaseUrl);
			this.TxtDesc.Text = modInfo.Desc ?? string.Empty;
		}

		private void BtnShowInTree_Click(object sender, RoutedEventArgs e)
		{
			this.ShowInTree?.Invoke(sender, e);
		}
		internal event EventHandler<EventArgs> ShowInTree;

		private void BtnLaunch_Click(object sender, RoutedEventArgs e)
		{
			this.LaunchMod?.Invoke(sender, e);
		}
		internal event EventHandler<EventArgs> LaunchMod;
	}
}
