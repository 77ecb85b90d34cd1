using System.Windows;

namespace BrutalLegendModManager.Ftp
{
    /// <summary>
    /// Asks for a single name. Cancel (the button, Escape or closing) closes with no result.
    /// </summary>
    public partial class NameWindow : Window
    {
        private readonly bool allowBlank;

        private NameWindow(string title, string prompt, string initialValue, Window owner, bool allowBlank)
        {
            this.InitializeComponent();
            this.Owner = owner;

            this.Title = title;
            this.TbPrompt.Text = prompt;
            this.TxtName.Text = initialValue ?? string.Empty;
            this.allowBlank = allowBlank;
        }

        /// <summary>
        /// Returns the trimmed text on OK, or null on Cancel.
        /// </summary>
        internal static string GetNewName(string title, string prompt, string initialValue, Window owner, bool allowBlank)
        {
            var window = new NameWindow(title, prompt, initialValue, owner, allowBlank);
            return window.ShowDialog() == true ? window.TxtName.Text.Trim() : null;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Blank text keeps the dialog open unless blank is allowed.
            if (!this.allowBlank && string.IsNullOrWhiteSpace(this.TxtName.Text))
            {
                MessageBox.Show(this, "Please enter a name.", "Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            this.DialogResult = true;
        }
    }
}
