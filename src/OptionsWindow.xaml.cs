/*
 * A dialog that edits the mod options through IOptionsForMods, where each option maps onto a check
 * box or the max-units text box. On open, the handler fills the controls through that interface.
 * On save, it reads them back, writes its JSON settings and then the game config files, and closes
 * the window. Errors from loading or saving are shown in a message box instead of propagating.
 */
using BrutalLegendModManager.Utilities;
using System;
using System.Windows;

namespace BrutalLegendModManager
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : Window, IOptionsForMods
    {
        readonly OptionsHandler handler;
        readonly BrutalDirectories blDirs;
        readonly SelectableMod selectedMod;

        /// <summary>
        /// Set to true as soon as Save is clicked, before the writes run, and read by the caller
        /// after the dialog closes.
        /// </summary>
        internal bool MadeChanges { get; private set; }

        internal OptionsWindow(OptionsHandler optionsHandler, BrutalDirectories brutalDirs, SelectableMod selectedBlMod, Window owner)
        {
            this.InitializeComponent();
            this.Owner = owner;

            this.handler = Ensure.ArgNotNull(optionsHandler, nameof(optionsHandler));
            this.blDirs = Ensure.ArgNotNull(brutalDirs, nameof(brutalDirs));
            // May be null, and the save then treats the game as not the original.
            this.selectedMod = selectedBlMod;

            try
            {
                // If loading fails, the error is shown and the window still opens with the
                // controls' default values.
                this.handler.SetOptionsInUi(this);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        bool IOptionsForMods.SkipLogos
        {
            get => this.ChkSkipLogo.IsChecked == true;
            set => this.ChkSkipLogo.IsChecked = value;
        }

        bool IOptionsForMods.Ps3
        {
            get => this.ChkUsePs3.IsChecked == true;
            set => this.ChkUsePs3.IsChecked = value;
        }

        bool IOptionsForMods.Fly
        {
            get => this.ChkFlying.IsChecked == true;
            set => this.ChkFlying.IsChecked = value;
        }

        bool IOptionsForMods.DisableChecksum
        {
            get => this.ChkDisableChecksum.IsChecked == true;
            set => this.ChkDisableChecksum.IsChecked = value;
        }

        bool IOptionsForMods.OverrideMaxUnits
        {
            get => this.ChkOverrideMaxUnits.IsChecked == true;
            set => this.ChkOverrideMaxUnits.IsChecked = value;
        }

        int? IOptionsForMods.MaxUnits
        {
            get => this.GetMaxUnits();
            // Null clears the box. Invariant culture writes the number in the same form that
            // GetMaxUnits parses.
            set => this.TxtMaxUnits.Text = value?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// Blank text means no value. Otherwise the text must be a non-negative integer in
        /// invariant culture: " 12 " gives 12, while "-3" and "12a" throw. Because the MaxUnits
        /// getter calls this, a bad value raises an exception when the handler reads MaxUnits.
        /// </summary>
        int? GetMaxUnits()
        {
            var txt = TxtMaxUnits.Text;
            if (string.IsNullOrWhiteSpace(txt)) { return null; }
            if (!int.TryParse(txt, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var value))
            {
                throw new Exception("The maximum units value is not a recognized number.");
            }
            if (value < 0)
            {
                throw new Exception("The maximum units is not allowed to be a negative value.");
            }
            return value;
        }

        void ChkOverrideMaxUnits_Changed(object sender, RoutedEventArgs e)
        {
            // The text box is editable only while Override is ticked; an indeterminate (null)
            // state disables it.
            TxtMaxUnits.IsEnabled = ChkOverrideMaxUnits.IsChecked == true;
        }

        void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MadeChanges = true;
                // The JSON save runs first, so if it throws, the config files are left untouched
                // and the window stays open.
                this.handler.SaveToJsonFile(this);
                // The first argument is true only when a mod is selected and that mod is the
                // original game.
                this.handler.SaveToBlConfigFiles(this.selectedMod?.IsOriginal == true, this.blDirs.BlConfigOverridesFilePath, this.blDirs.BlConfigDefaultsFilePath);
                MessageBox.Show("The option preferences have been saved.");
                this.Close();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
