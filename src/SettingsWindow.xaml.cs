/*
 * Edits the settings held in a MainSettings object: the constructor fills the fields from it, and
 * Save or closing on a first run passes the fields back through MainSettings.Save. On a first run
 * the window cannot simply be closed; the user must save, confirm leaving without saving, or
 * cancel. Errors from saving are shown through ExceptionHandler and the window stays open.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
	public partial class SettingsWindow : Window
	{
		private readonly MainSettings settings;

		public SettingsWindow(MainSettings currentSettings, Window owner)
		{
			InitializeComponent();

			this.Owner = owner;
			this.settings = Ensure.ArgNotNull(currentSettings, nameof(currentSettings));
			this.TbFirstRun.Visibility = settings.FirstRun ? Visibility.Visible : Visibility.Collapsed;
			this.TxtSteamDir.Text = settings.EnteredSteamDirectory ?? string.Empty;
			this.TxtDataDir.Text = settings.DataDir ?? string.Empty;
			this.TxtModsCacheSizeMb.Text = settings.MaxCacheMb.ToString(CultureInfo.InvariantCulture);
			// The run command is left blank when it matches the default, so saving a blank field
			// keeps the default.
			this.TxtRunApp.Text = !string.Equals(settings.RunApp, MainSettings.DefaultRunApp, StringComparison.Ordinal) ? settings.RunApp ?? string.Empty : string.Empty;
			this.ChkShowBeta.IsChecked = true;
			this.ChkShowBeta.Visibility = System.Windows.Visibility.Hidden;
		}

		private void BtnSave_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SaveSettings();
			}
			catch (System.Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		private void SaveSettings()
		{			
			// A blank field stays null, which makes Save use the default size.
			long? maxCacheMb = null;
			var maxCacheMbText = this.TxtModsCacheSizeMb.Text;
			if (!string.IsNullOrWhiteSpace(maxCacheMbText))
			{
				if (!long.TryParse(maxCacheMbText, NumberStyles.Integer, CultureInfo.InvariantCulture, out long maxCacheMbTemp))
				{
					throw new Exception("The value '" + maxCacheMbText + "' cannot be interpreted as a number.");
				}
				maxCacheMb = maxCacheMbTemp;
				// Matches the load rule that clamps values below -1, so for example -2 is rejected
				// here instead of being changed silently.
				if (maxCacheMb < -1)
				{
					throw new Exception("The cache limit must be -1 or above.");
				}
			}

			this.settings.Save(steamDir: this.TxtSteamDir.Text, dataDir: this.TxtDataDir.Text, maxCacheMb: maxCacheMb, runApp: this.TxtRunApp.Text, showBeta: this.ChkShowBeta.IsChecked == true);
			System.Windows.MessageBox.Show("The configuration file has been saved.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
			// Closing via DialogResult raises Window_Closing, but Save has already cleared
			// FirstRun by then, so no prompt appears.
			this.DialogResult = true;
		}

		private void ChooseDir(TextBox dirTextBox)
		{
			Ensure.ArgNotNull(dirTextBox, nameof(dirTextBox));
			using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
			{
				var dir = dirTextBox.Text;

				// The current text may not be a usable starting folder, so the dialog may open at
				// its default location instead.
				Safe.TryAction(() =>
				{
					dlg.SelectedPath = dir.Trim();
				});

				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					dirTextBox.Text = dlg.SelectedPath ?? string.Empty;
				}
			}
		}

		private void BtnChooseSteamDir_Click(object sender, RoutedEventArgs e)
		{
			ChooseDir(this.TxtSteamDir);
		}

		private void BtnChooseDataDir_Click(object sender, RoutedEventArgs e)
		{
			ChooseDir(this.TxtDataDir);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// No lets the close go ahead without saving. If the save chosen with Yes fails, the
			// close is cancelled and the error shown.
			if (this.settings?.FirstRun == true)
			{
				var userChoice = MessageBox.Show(string.Join(Environment.NewLine, new[]
				{
					"You must first save your settings to continue.",
					string.Empty,
					"Click Yes to save your settings.",
					"Click No to close this window without saving.",
					"Click Cancel to return to the settings screen."
				}), "Warning", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);

				if (userChoice == MessageBoxResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
				else if (userChoice == MessageBoxResult.Yes)
				{
					try
					{
						this.SaveSettings();
					}
					catch (System.Exception ex)
					{
						e.Cancel = true;
						ExceptionHandler.HandleException(ex);
					}
				}
			}
		}
	}
}
