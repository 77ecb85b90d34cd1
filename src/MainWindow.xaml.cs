using BrutalLegendModManager.Ftp;
using BrutalLegendModManager.Utilities;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BrutalLegendModManager
{
    public partial class MainWindow : Window
    {
        // The mods website's root comes from BLMODS_SITE_URL; the other addresses hang off it.
        private static readonly string siteRootUrl = Environment.GetEnvironmentVariable("BLMODS_SITE_URL") ?? "http://localhost:8080";
        private static readonly string modsInfoUrl = siteRootUrl + "/mods.json";
        private static readonly string modsBaseUrl = siteRootUrl + "/Mods";
        private static readonly string refreshUrl = siteRootUrl + "/refresh";

        private MainSettings settings;
        private readonly OptionsHandler optionsHandler;
        private readonly Uri ftpUrlOrNull;
        private SiteTree tree;
        private SelectableModByModIdList modsByModId;
        private ModFilesRepository modsCache;
        private KnownFilesBackup knownBackups;
        private PacksDirectoryReader reader;
        private CancellationTokenSource canceler;

        public MainWindow(MainSettings settings)
        {
            this.InitializeComponent();

            this.settings = Ensure.ArgNotNull(settings, nameof(settings));

            // An unreadable options file is reported, and the defaults are used instead.
            try
            {
                this.optionsHandler = OptionsHandler.FromFileIfFound();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                this.optionsHandler = OptionsHandler.MakeDefault();
            }

            // The FTP button only shows for an absolute ftp:// address in BLMODS_FTP_URL.
            if (Uri.TryCreate(Environment.GetEnvironmentVariable("BLMODS_FTP_URL"), UriKind.Absolute, out var ftpUrl) && ftpUrl.Scheme == Uri.UriSchemeFtp)
            {
                this.ftpUrlOrNull = ftpUrl;
            }
            this.BtnFtp.Visibility = this.ftpUrlOrNull != null ? Visibility.Visible : Visibility.Collapsed;

            this.ModInfoInstalled.ShowInTree += this.ModInfoInstalled_ShowInTree;
            this.ModInfoSelected.LaunchMod += this.ModInfoSelected_LaunchMod;
        }

        /// <summary>
        /// Reloads the mods list and tree, the cache and backups, and then reads the packs folder.
        /// </summary>
        private async Task RefreshEverything(CancellationToken token)
        {
            // When the site can't be read, the list holds the original game alone.
            SiteZipFileByDownloadKeyList zips = null;
            try
            {
                zips = await SiteReader.ReadSite(modsInfoUrl);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            var mods = new SelectableModByDownloadKeyList(new[] { SelectableMod.CreateOriginal() }
                .Concat(zips?.Select(SelectableMod.FromZip) ?? Enumerable.Empty<SelectableMod>()));

            // The old tree's expansion and selection are carried over to the new one.
            var snapshot = this.tree?.MakeSnapshot();
            this.tree = new SiteTree(mods);
            this.TvMods.ItemsSource = this.tree.RootItems;
            if (snapshot != null)
            {
                this.tree.UpdateFromSnapshot(snapshot);
            }
            if (!this.settings.ShowBeta)
            {
                foreach (var item in this.tree.RootItems)
                {
                    item.SetFilterRecursively(x => !x.IsBeta);
                }
            }

            this.modsByModId = new SelectableModByModIdList(mods);
            this.modsCache = new ModFilesRepository(this.settings, this.modsByModId);
            this.knownBackups = new KnownFilesBackup(this.settings.OriginalsBackupDir);

            await this.ReadPacksDir(token);
        }

        /// <summary>
        /// Hashes the packs folder off the UI thread, then shows the installed mod and options.
        /// </summary>
        private async Task ReadPacksDir(CancellationToken token)
        {
            var dirs = this.settings.BrutalDirs;
            // Made on the UI thread, so the reports are shown there.
            IProgress<FileStartingHashProgress> progress = new Progress<FileStartingHashProgress>(x =>
                this.TbStatus.Text = $"Reading the game files: file {x.FileIndex + 1} of {x.TotalFiles}");
            this.reader = await Task.Run(() => new PacksDirectoryReader(dirs, progress.Report, token));

            var installed = this.GetInstalledModOrNull();
            if (installed != null)
            {
                this.ModInfoInstalled.PopulateModInfo(installed, this.tree.TryGetByDownloadKey(installed.DownloadKey).TreePath, true, modsBaseUrl);
                this.ModInfoInstalled.BtnShowInTree.Visibility = Visibility.Visible;
            }
            else
            {
                this.ModInfoInstalled.PopulateUnknownMod(this.reader.ModId);
                this.ModInfoInstalled.BtnShowInTree.Visibility = Visibility.Hidden;
            }
            this.ShowOptions();
        }

        private SelectableMod GetInstalledModOrNull()
        {
            return this.reader == null ? null : this.modsByModId.ByKeyOrFallback(this.reader.ModId.ShortHash, null);
        }

        /// <summary>
        /// Options not allowed on the original game are struck through while it is installed.
        /// </summary>
        private void ShowOptions()
        {
            var onOriginal = this.GetInstalledModOrNull()?.IsOriginal == true;
            this.LbOptions.Items.Clear();
            foreach (var option in this.optionsHandler.GetUiDisplayOptions())
            {
                option.DecorationsApplied = onOriginal && !option.AllowOnOriginal;
                this.LbOptions.Items.Add(new TextBlock
                {
                    Text = option.Display,
                    TextDecorations = option.DecorationsApplied ? TextDecorations.Strikethrough : null
                });
            }
        }

        /// <summary>
        /// Disables the window and enables Cancel while the action runs; errors are reported here
        /// and not rethrown.
        /// </summary>
        private async Task DoBusyOp(Func<CancellationToken, Task> longAction)
        {
            Ensure.ArgNotNull(longAction, nameof(longAction));

            try
            {
                try
                {
                    this.canceler = new CancellationTokenSource();
                    this.MainGrid.IsEnabled = false;
                    this.BtnCancel.IsEnabled = true;

                    await longAction(this.canceler.Token);
                }
                finally
                {
                    this.MainGrid.IsEnabled = true;
                    this.BtnCancel.IsEnabled = false;
                    this.TbStatus.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await this.DoBusyOp(this.RefreshEverything);
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await this.DoBusyOp(this.RefreshEverything);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.canceler?.Cancel();
        }

        private void TvMods_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Folders have no mod, so only Launch is hidden for them.
            if (this.TvMods.SelectedItem is SiteTreeViewItem item && item.ModOrNull != null)
            {
                this.ModInfoSelected.PopulateModInfo(item.ModOrNull, item.TreePath, false, modsBaseUrl);
                this.ModInfoSelected.BtnLaunch.Visibility = Visibility.Visible;
            }
            else
            {
                this.ModInfoSelected.BtnLaunch.Visibility = Visibility.Hidden;
            }
        }

        private void ModInfoInstalled_ShowInTree(object sender, EventArgs e)
        {
            this.tree.TryGetByPath(this.ModInfoInstalled.TreePathOrNull)?.SelectAndBringIntoView();
        }

        private async void ModInfoSelected_LaunchMod(object sender, EventArgs e)
        {
            var mod = this.ModInfoSelected.ModInfoOrNull;

            await this.DoBusyOp(async token =>
            {
                var dirs = this.settings.BrutalDirs;
                // The folder is read again only when its file list changed since the last read.
                if (this.reader == null || !PacksDirectoryReader.CheckFilesOnly(dirs).ListHash.IsSameHash(this.reader.BasicInfoHash))
                {
                    await this.ReadPacksDir(token);
                }

                await this.reader.Install(mod, this.modsCache, this.knownBackups, modsBaseUrl, token, new Progress<string>(x => this.TbStatus.Text = x));
                this.optionsHandler.SaveToBlConfigFiles(mod.IsOriginal, dirs.BlConfigOverridesFilePath, dirs.BlConfigDefaultsFilePath);

                // Read again so the installed mod shows the one just put in.
                await this.ReadPacksDir(token);

                Process.Start(new ProcessStartInfo(this.settings.RunApp) { UseShellExecute = true });
            });
        }

        private void BtnOptions_Click(object sender, RoutedEventArgs e)
        {
            var optionsWindow = new OptionsWindow(this.optionsHandler, this.settings.BrutalDirs, this.GetInstalledModOrNull(), this);
            optionsWindow.ShowDialog();
            if (optionsWindow.MadeChanges)
            {
                this.ShowOptions();
            }
        }

        private async void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            if (new SettingsWindow(this.settings, this).ShowDialog() == true)
            {
                await this.DoBusyOp(async token =>
                {
                    // The window saved the file, so the settings are loaded again from it.
                    this.settings = MainSettings.FromFileOrFail();
                    this.settings.EnsureAllDirectoriesExist();
                    await this.RefreshEverything(token);
                });
            }
        }

        private async void BtnFtp_Click(object sender, RoutedEventArgs e)
        {
            var ftpWindow = new FtpWindow(new FtpCommands(this.ftpUrlOrNull), refreshUrl) { Owner = this };
            ftpWindow.ShowDialog();
            if (ftpWindow.RefreshedAtLeastOnce)
            {
                await this.DoBusyOp(this.RefreshEverything);
            }
        }
    }
}
