/*
 * Lets a user browse and change a tree of zip mods and their matching .txt descriptions on an FTP
 * server, through a folder tree, a file list and a description box. Every change goes through
 * FtpOpAndRefresh. It runs the FTP action inside DoBusyOp, flags that the mod list needs
 * refreshing, reloads the whole recursive listing into a new FtpSiteTree, and then reselects an
 * item by its full path. After each reload a background thread fills in descriptions, and a
 * CancellationTokenSource is swapped on each reload so that earlier fetches stop. When the window
 * closes, or after an upload, a GET to refreshModsUrl is sent if changes are pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using BrutalLegendModManager.Utilities;
using FluentFTP;
using Microsoft.Win32;

namespace BrutalLegendModManager.Ftp
{
    public partial class FtpWindow : Window
    {
        /// <summary>
        /// Wrapper that every FTP call goes through: Do runs an action and Get runs an action that
        /// returns a result, each given an FtpClient.
        /// </summary>
        private readonly FtpCommands client;
        private readonly OpenFileDialog uploadModDialog = new OpenFileDialog()
        {
            CheckFileExists = true,
            CheckPathExists = true,
            DefaultExt = ".zip",
            Filter = "Zip files (*.zip)|*.zip",
            Multiselect = false,
            ValidateNames = true,
        };
        /// <summary>
        /// Cached listing from the last refresh. The duplicate-name checks and path lookups all
        /// read this, so they can lag behind changes made on the server by anyone else since then.
        /// </summary>
        private FtpSiteTree tree;
        /// <summary>
        /// Replaced on each refresh. Cancelling the old source stops the description fetch still
        /// running from the previous listing.
        /// </summary>
        private CancellationTokenSource canceler;
        private Thread textFilesThread;
        /// <summary>
        /// needToRefreshMods starts true, so closing the window sends the refresh request even if
        /// nothing was changed here.
        /// </summary>
        private bool alreadyLoaded, needToRefreshMods = true;

        private readonly string refreshModsUrl;
        /// <summary>
        /// Set whenever the refresh URL is requested, for code that holds this window to read.
        /// </summary>
        internal bool RefreshedAtLeastOnce;
        internal FtpWindow(FtpCommands ftpCommands, string refreshModsUrl)
        {
            this.InitializeComponent();

            this.client = Ensure.ArgNotNull(ftpCommands, nameof(ftpCommands));

            this.refreshModsUrl = refreshModsUrl;

            // Called once here so the initial wrapping matches the checkbox before any click.
            this.UpdateDescriptionTextWrapping();
        }

        // UI
        #region UI
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once in WPF, so the full listing is only loaded the first
            // time.
            if (!this.alreadyLoaded)
            {
                this.alreadyLoaded = true;
                await this.RefreshEverythingAsBusyOp();
            }
        }

        private async Task RefreshEverythingAsBusyOp()
        {
            await this.DoBusyOp(this.RefreshEverything);
        }

        private async Task RefreshEverything()
        {
            // Cancel the previous token before replacing it, so the background description loop
            // from the last listing stops at its next check.
            if (this.canceler != null)
            {
                this.canceler.Cancel();
            }

            this.canceler = new CancellationTokenSource();
            var token = this.GetToken();

            // Clear the details and both trees first, so nothing from the old listing stays
            // selectable while the new one loads.
            this.TbName.Text = string.Empty;
            this.TbSize.Text = string.Empty;
            this.TbLastModTime.Text = string.Empty;
            this.TxtDesc.Text = string.Empty;
            this.TvFiles.ItemsSource = null;
            this.TvDirs.ItemsSource = null;

            await client.Do(async ftp =>
            {
                // One recursive listing from "/" builds the whole tree in a single call; the root
                // is wrapped in an array because ItemsSource needs a collection.
                this.tree = await FtpSiteTree.FromListItems(await ftp.GetListingAsync("/",
                    FtpListOption.Recursive, token), null);
                this.TvDirs.ItemsSource = new[] { this.tree.Root };
            });

            var files = this.tree.GetAllFiles();

            // The thread only starts GetAllFtpTextFiles, an async void method. IsBackground lets
            // the process end without waiting for it.
            this.textFilesThread = new Thread(() =>
            {
                this.GetAllFtpTextFiles(files, token);
            });
            this.textFilesThread.IsBackground = true;
            this.textFilesThread.Start();
        }

        private CancellationToken GetToken()
        {
            var canc = this.canceler;
            // With no source yet, the default token is returned, which never cancels. Lambdas call
            // this when they run, so they get whichever source is current at that moment.
            return canc == null ? default(CancellationToken) : canc.Token;
        }

        private Task FtpOpAndRefresh(Func<FtpClient, Task> ftpAction, FtpTreeViewItem selectAfterRefresh)
        {
            // Passes only the full path, because the tree is rebuilt and the old item object will
            // not be in it; null gives no reselection.
            return this.FtpOpAndRefresh(ftpAction, selectAfterRefresh?.FullName);
        }

        private async Task FtpOpAndRefresh(Func<FtpClient, Task> ftpAction, string selectFullPathAfterRefresh)
        {
            Ensure.ArgNotNull(ftpAction, nameof(ftpAction));

            await this.DoBusyOp(async () =>
            {
                await this.client.Do(ftpAction);

                // Set before the reload so a later close knows the server changed; UploadFileAsync
                // may clear it again afterwards.
                this.needToRefreshMods = true;
                await this.RefreshEverything();
            });

            // This runs even when the FTP action failed, since DoBusyOp catches the exception, and
            // the path is looked up in whatever tree is current.
            if (selectFullPathAfterRefresh != null)
            {
                this.SelectFileOrDirectory(selectFullPathAfterRefresh);
            }
        }

        private async Task DoBusyOp(Func<Task> longAction)
        {
            Ensure.ArgNotNull(longAction, nameof(longAction));

            try
            {
                // The inner finally restores the spinner and grid before the outer catch handles
                // the error, so the window is re-enabled even when the action fails.
                try
                {
                    this.BusySpinnerControl.Visibility = Visibility.Visible;
                    this.MainGrid.IsEnabled = false;

                    await longAction();
                }
                finally
                {
                    this.BusySpinnerControl.Visibility = Visibility.Collapsed;
                    this.MainGrid.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Catching here stops the exception from leaving the async void handlers that
                // await this.
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void GetAllFtpTextFiles(IEnumerable<FtpTreeViewItem> files, CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();

                await client.Do(async ftp =>
                {
                    // Only files with a matching description item are fetched; the rest keep no
                    // description.
                    foreach (var file in files.Where(x => x.DescriptionItemOrNull != null))
                    {
                        token.ThrowIfCancellationRequested();

                        try
                        {
                            // Each failure is swallowed on its own, so one unreadable description
                            // does not stop the rest.
                            file.SetDescription(await this.GetFtpTextFile(file.DescriptionItemOrNull, ftp, token));
                        }
                        catch
                        {
                        }
                    }
                });
            }
            catch
            {
            }
        }

        private async Task<string> GetFtpTextFile(FtpListItem remoteTextFile, FtpClient ftp, CancellationToken token)
        {
            Ensure.ArgNotNull(remoteTextFile, nameof(remoteTextFile));

            var content = await ftp.DownloadAsync(remoteTextFile.FullName, token);
            // The downloaded bytes are decoded as UTF-8, the same encoding
            // LinkUpdateDescription_RequestNavigate uses to upload text.
            return Safe.UTF8.GetString(content);
        }

        private void TvDirs_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The file list always shows the selected folder's files. This is why file actions use
            // the selected folder as the file's parent.
            this.TvFiles.ItemsSource = (this.TvDirs.SelectedItem as FtpTreeViewItem)?.SortedFiles;
        }

        private async void TvFiles_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var file = this.TvFiles.SelectedItem as FtpTreeViewItem;

            this.TbName.Text = file?.FilenameWithoutExtension() ?? string.Empty;
            var size = file?.MainItemOrNull?.Size;
            // The N0 format adds group separators for the current culture and no decimals, e.g.
            // 1234567 becomes "1,234,567 bytes" with an English culture.
            this.TbSize.Text = (size == null ? string.Empty : string.Format("{0:N0} bytes", size.Value));
            var modified = file?.MainItemOrNull?.RawModified;
            // The quoted literals keep '-', ' ' and ':' fixed, whatever separators the current
            // culture uses.
            this.TbLastModTime.Text = (modified == null ? string.Empty : string.Format("{0:yyyy'-'MM'-'dd' 'HH':'mm':'ss} (server time)", modified.Value));

            var descItem = file?.DescriptionItemOrNull;
            // A description already fetched, by the background thread or an earlier selection, is
            // shown from memory. A file with no description item shows an empty box.
            if (file == null || file.DescriptionChecked || descItem == null)
            {
                this.TxtDesc.Text = file?.Description ?? string.Empty;
                return;
            }

            this.TxtDesc.Text = "Loading... please wait.";

            // Downloads on demand when the background thread has not reached this file yet.
            var txt = await this.client.Get(x => this.GetFtpTextFile(descItem, x, this.GetToken()));
            file.SetDescription(txt);
            // Another mod may have been selected while this one's text was downloading.
            if (this.TvFiles.SelectedItem == file)
            {
                this.TxtDesc.Text = file.Description ?? string.Empty;
            }
        }

        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Both flags are cleared before the await, so a second Closing event while the request
            // is pending does not send it again.
            if (this.needToRefreshMods && !string.IsNullOrWhiteSpace(this.refreshModsUrl))
            {
                this.needToRefreshMods = false;
                this.RefreshedAtLeastOnce = true;

                await this.DoBusyOp(async () =>
                {
                    await SiteReader.ReadSiteAsText(this.refreshModsUrl);
                });
            }
        }

        // Dirs
        private async void LinkAddDir_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // true allows the root as the parent, so folders can be added at the top level.
            var parentForNewDir = this.GetSelectedDirOrFail(true);
            var newName = NameWindow.GetNewName("Add folder", "Folder name",
                string.Empty, this, false);
            if (string.IsNullOrWhiteSpace(newName))
            {
                return;
            }

            var newFullDir = parentForNewDir.AddFilenameToDirectory(newName);
            // The check is against the cached tree and is thrown before any FTP call, so nothing
            // on the server changes.
            if (this.tree.Contains(newFullDir))
            {
                throw new Exception("A folder with the same name already exists.");
            }

            await this.FtpOpAndRefresh(async ftp =>
            {
                // The false argument means no force-create. The new folder's path is reselected
                // after the reload.
                await ftp.CreateDirectoryAsync(newFullDir, false, this.GetToken());
            }, newFullDir);
        }

        private async void LinkRenameDir_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var dir = this.GetSelectedDirOrFail(false);
            var newName = NameWindow.GetNewName("Rename folder", "New folder name",
                dir.FolderNameOnly(), this, false);
            if (string.IsNullOrWhiteSpace(newName))
            {
                return;
            }

            // The new path keeps the old parent and replaces only the last segment, e.g. "/a/old"
            // renamed to "new" gives "/a/new".
            var newFullDir = dir.ParentFolderOrFail().AddFilenameToDirectory(newName);
            // Ordinal comparison, so a name that differs from the old one only in letter case
            // passes this check.
            if (string.Equals(dir.FolderNameOnly(), newName, StringComparison.Ordinal))
            {
                throw new Exception("The new name matches the old name.");
            }

            if (this.tree.Contains(newFullDir))
            {
                throw new Exception("A folder with the same name already exists.");
            }

            await this.FtpOpAndRefresh(async ftp =>
            {
                // With FtpRemoteExists.Skip the call returns false rather than replacing an
                // existing target, and that false becomes the error below.
                if (!await ftp.MoveDirectoryAsync(dir.FullName, newFullDir,
                    FtpRemoteExists.Skip, this.GetToken()))
                {
                    throw new Exception("The directory could not be renamed.");
                }
            }, newFullDir);
        }

        private async void LinkMoveDir_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var oldDir = this.GetSelectedDirOrFail(false);
            var oldParent = oldDir.ParentFolderOrFail();

            // Null means the user cancelled the folder picker, and nothing happens.
            var selectedNewParent = await FolderSelectorWindow.ChooseFolderOrNull(this, this.tree);
            if (selectedNewParent == null)
            {
                return;
            }

            var newDirFullName = selectedNewParent.AddFilenameToDirectory(oldDir.FolderNameOnly());
            // Moving into the current parent would keep the same path, so it is rejected.
            if (string.Equals(oldParent.FullName, selectedNewParent.FullName, StringComparison.Ordinal))
            {
                throw new Exception("The destination folder is not allowed to be the same as the source folder.");
            }

            if (this.tree.Contains(newDirFullName))
            {
                throw new Exception("A folder with the same name already exists in that folder.");
            }

            await this.FtpOpAndRefresh(async ftp =>
            {
                if (!await ftp.MoveDirectoryAsync(oldDir.FullName, newDirFullName,
                    FtpRemoteExists.Skip, this.GetToken()))
                {
                    throw new Exception("The directory could not be moved.");
                }
            }, newDirFullName);
        }

        private async void LinkDeleteDir_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var dir = this.GetSelectedDirOrFail(false);
            // Only empty folders can be deleted, so files and their descriptions are never removed
            // by a folder delete.
            if (dir.HasChildren())
            {
                throw new Exception("Only empty folders are allowed to be deleted. Please delete any folders or files within this folder first.");
            }

            var deleteResult = MessageBox.Show(this, "Are you sure you want to delete the '" + dir.FolderNameOnly() + "' folder?", "Confirm", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            if (deleteResult != MessageBoxResult.OK)
            {
                return;
            }

            await this.FtpOpAndRefresh(async ftp =>
            {
                await ftp.DeleteDirectoryAsync(dir.FullName, this.GetToken());
            }, dir.ParentFolderOrNull);
        }

        private FtpTreeViewItem GetSelectedDirOrFail(bool allowRoot)
        {
            var dir = this.TvDirs.SelectedItem as FtpTreeViewItem;
            if (dir == null)
            {
                throw new Exception("Please select a folder.");
            }

            // Rename, move and delete pass false because the root has no parent folder to work in.
            if (!allowRoot && dir.IsRoot)
            {
                throw new Exception("Please select a folder other than the root folder.");
            }

            return dir;
        }

        // Files
        private FtpTreeViewItem GetSelectedFileOrFail()
        {
            return (this.TvFiles.SelectedItem as FtpTreeViewItem) ?? throw new Exception("Please select a file.");
        }

        private void TvFiles_DragOver(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect; other data keeps the effect WPF already set.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
        }

        private async void TvFiles_Drop(object sender, DragEventArgs e)
        {
            // Errors are caught here directly because this handler is not wrapped in DoBusyOp
            // until the upload starts.
            try
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files == null || files.Length == 0)
                {
                    return;
                }

                if (files.Length > 1)
                {
                    throw new Exception("Only one file upload at a time is allowed.");
                }

                // The drop target is the selected folder, not a folder under the mouse pointer.
                var commonDir = this.GetSelectedDirOrFail(true);
                await this.UploadFileAsync(new FileInfo(files[0]), commonDir);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void LinkUploadFile_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var commonDir = this.GetSelectedDirOrFail(true);

            // ShowDialog returns bool?, and only an explicit true counts as a choice.
            var fileToUpload = this.uploadModDialog.ShowDialog() == true
                ? new FileInfo(this.uploadModDialog.FileName)
                : null;
            if (fileToUpload == null)
            {
                return;
            }

            await this.UploadFileAsync(fileToUpload, commonDir);
        }

        private async Task UploadFileAsync(FileInfo fileToUpload, FtpTreeViewItem dir)
        {
            Ensure.ArgNotNull(fileToUpload, nameof(fileToUpload));
            Ensure.ArgNotNull(dir, nameof(dir));

            // Rechecked here because a dropped file skips the dialog's zip filter.
            if (!string.Equals(fileToUpload.Extension, ".zip", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Only zip files are allowed.");
            }

            var uploadFullName = dir.AddFilenameToDirectory(fileToUpload.Name);

            // If the user agrees to overwrite, the upload below uses FtpRemoteExists.Overwrite.
            if (this.tree.Contains(uploadFullName))
            {
                var result = MessageBox.Show("That file already exists. Do you wish to overwrite it?", "Confirm", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result != MessageBoxResult.OK)
                {
                    return;
                }
            }

            // The zip's contents are checked locally before any network work, so an archive with
            // no known mod files is rejected.
            if (ZipExtractor.GetKnownFilesFromZipFile(fileToUpload.FullName).Count == 0)
            {
                throw new Exception("The zip file does not appear to contain any of the necessary files for a mod.");
            }
            else
            {
                var pinged = false;
                await this.FtpOpAndRefresh(async ftp =>
                {
                    // The false argument skips creating missing remote folders, which are already
                    // in the tree. FtpVerify.Throw makes a failed transfer check raise an
                    // exception instead of returning a status.
                    var status = await ftp.UploadFileAsync(fileToUpload.FullName, uploadFullName, FtpRemoteExists.Overwrite, false,
                        FtpVerify.Throw, null, this.GetToken());

                    switch (status)
                    {
                        case FtpStatus.Success:
                            // no-op
                            break;
                        case FtpStatus.Skipped:
                            throw new Exception("The upload was skipped.");
                        case FtpStatus.Failed:
                        default:
                            // Failed and any value not listed here both throw, so only Success
                            // goes on to the refresh ping.
                            throw new Exception(status == FtpStatus.Failed ? "The upload failed." : string.Format("Unknown status for the upload: '{0}'", status));
                    }

                    // The ping is sent inside the busy operation, right after a successful upload,
                    // rather than waiting for the window to close.
                    if (!string.IsNullOrWhiteSpace(this.refreshModsUrl))
                    {
                        this.RefreshedAtLeastOnce = true;
                        await SiteReader.ReadSiteAsText(this.refreshModsUrl);
                        pinged = true;
                    }
                }, uploadFullName);
                // Cleared after FtpOpAndRefresh set it when the ping above happened. Closing the
                // window then does not ping again.
                if (pinged)
                {
                    this.needToRefreshMods = false;
                }
            }
        }

        private async void LinkRenameFile_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var commonDir = this.GetSelectedDirOrFail(true);
            var oldFile = this.GetSelectedFileOrFail();
            var newName = NameWindow.GetNewName("Rename mod", "New mod name",
                oldFile.FilenameWithoutExtension(), this, false);
            if (string.IsNullOrWhiteSpace(newName))
            {
                return;
            }

            // The new name always gets ".zip" in the folder shown in the file list, e.g. "Cool
            // Mod" becomes "<folder>/Cool Mod.zip".
            var newFullFile = commonDir.AddFilenameToDirectory(newName + ".zip");
            if (string.Equals(oldFile.FilenameWithoutExtension(), newName, StringComparison.Ordinal))
            {
                throw new Exception("The new name matches the old name.");
            }

            if (this.tree.Contains(newFullFile))
            {
                throw new Exception("A mod with the same name already exists.");
            }

            // The description path is read from the current tree before the FTP action, which the
            // reload replaces afterwards.
            var oldTextFullFile = oldFile.DescriptionItemOrNull?.FullName;

            await this.FtpOpAndRefresh(async ftp =>
            {
                if (!await ftp.MoveFileAsync(oldFile.FullName, newFullFile, FtpRemoteExists.Skip, this.GetToken()))
                {
                    throw new Exception("The mod could not be renamed.");
                }

                if (!string.IsNullOrWhiteSpace(oldTextFullFile))
                {
                    var newTextFullFile = commonDir.AddFilenameToDirectory(newName + ".txt");
                    // The description follows the new base name and overwrites any .txt already
                    // there. Its result is not checked, so only a failed zip move raises an error.
                    await ftp.MoveFileAsync(oldTextFullFile, newTextFullFile, FtpRemoteExists.Overwrite, this.GetToken());
                }
            }, newFullFile);
        }

        private async void LinkDeleteFile_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var file = this.GetSelectedFileOrFail();
            var parent = this.GetSelectedDirOrFail(true);

            var deleteResult = MessageBox.Show(this, "Are you sure you want to delete the '" + file.FilenameWithoutExtension() + "' mod?", "Confirm", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            if (deleteResult != MessageBoxResult.OK)
            {
                return;
            }

            await this.FtpOpAndRefresh(async ftp =>
            {
                // The zip is deleted before its description, so if the zip delete throws, the
                // description stays.
                await ftp.DeleteFileAsync(file.MainItemOrFail().FullName, this.GetToken());

                var txtFile = file.DescriptionItemOrNull?.FullName;
                if (!string.IsNullOrWhiteSpace(txtFile))
                {
                    await ftp.DeleteFileAsync(txtFile, this.GetToken());
                }
            }, parent);
        }

        private async void LinkMoveFile_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var oldFile = this.GetSelectedFileOrFail();
            var oldParent = oldFile.ParentFolderOrFail();
            var newParent = await FolderSelectorWindow.ChooseFolderOrNull(this, this.tree);
            if (newParent == null)
            {
                return;
            }

            // The moved file keeps its base name and extension is set to .zip. The destination
            // folder, not the file, is reselected after the reload.
            var newFullFile = newParent.AddFilenameToDirectory(oldFile.FilenameWithoutExtension() + ".zip");
            if (string.Equals(oldParent.FullName, newParent.FullName, StringComparison.Ordinal))
            {
                throw new Exception("The destination folder is not allowed to be the same as the source folder.");
            }

            if (this.tree.Contains(newFullFile))
            {
                throw new Exception("A file with the same name already exists in that folder.");
            }

            var oldTextFullFile = oldFile.DescriptionItemOrNull?.FullName;

            await this.FtpOpAndRefresh(async ftp =>
            {
                if (!await ftp.MoveFileAsync(oldFile.FullName, newFullFile, FtpRemoteExists.Skip, this.GetToken()))
                {
                    throw new Exception("The mod file could not be moved.");
                }

                if (!string.IsNullOrWhiteSpace(oldTextFullFile))
                {
                    var newTextFullFile = newParent.AddFilenameToDirectory(oldFile.FilenameWithoutExtension() + ".txt");
                    // As with rename, the description moves to the same base name with .txt,
                    // overwriting any file there.
                    await ftp.MoveFileAsync(oldTextFullFile, newTextFullFile, FtpRemoteExists.Overwrite, this.GetToken());
                }
            }, newParent);
        }

        private string GetNewDescription()
        {
            var lines = StringHelpers.SplitToLines(this.TxtDesc.Text);
            // Blank lines are trimmed from the end, then from the start, and blank lines in the
            // middle are kept. For example "\n\nHi\n\nthere\n  \n" gives "Hi\r\n\r\nthere".
            while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines[lines.Count - 1]))
            {
                lines.RemoveAt(lines.Count - 1);
            }

            while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines[0]))
            {
                lines.RemoveAt(0);
            }

            // Lines are always rejoined with CRLF, whatever line breaks the text box held.
            return string.Join("\r\n", lines);
        }

        private async void LinkUpdateDescription_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var file = this.GetSelectedFileOrFail();
            var desc = this.GetNewDescription();
            var existingDescFile = file.DescriptionItemOrNull?.FullName;

            // Non-blank text is uploaded. Blank text deletes an existing description after asking.
            // Blank text with no description does nothing.
            if (!string.IsNullOrWhiteSpace(desc))
            {
                // With no existing description, a new one is created next to the zip with the same
                // base name and .txt.
                var intendedDescFile = existingDescFile ?? (file.ParentFolderOrFail().AddFilenameToDirectory(file.FilenameWithoutExtension() + ".txt"));

                await this.FtpOpAndRefresh(async ftp =>
                {
                    // The text is uploaded as UTF-8 bytes with Overwrite, so an edited description
                    // replaces the old file in place.
                    var status = await ftp.UploadAsync(Safe.UTF8.GetBytes(desc), intendedDescFile, FtpRemoteExists.Overwrite, false,
                        null, this.GetToken());
                    switch (status)
                    {
                        case FtpStatus.Success:
                            // no-op
                            break;
                        case FtpStatus.Skipped:
                            throw new Exception("The description upload was skipped.");
                        case FtpStatus.Failed:
                        default:
                            throw new Exception(status == FtpStatus.Failed ? "The description upload failed." : string.Format("Unknown status for the description upload: '{0}'", status));
                    }
                }, file);
            }
            else if (!string.IsNullOrWhiteSpace(existingDescFile))
            {
                if (MessageBox.Show(this, "Are you sure you want to have a blank description for this mod?", "Confirm", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
                {
                    return;
                }

                await this.FtpOpAndRefresh(async ftp =>
                {
                    await ftp.DeleteFileAsync(existingDescFile, this.GetToken());
                }, file);
            }

            // else no-op for trying to delete a file that doesn't exist
        }

        private void SelectFileOrDirectory(string fullFileOrFolder)
        {
            var toSelect = (fullFileOrFolder == null ? null : this.tree.TryGetByFullName(fullFileOrFolder));
            if (toSelect != null)
            {
                // A file is only visible once its parent folder is selected, because the file list
                // follows the folder selection, so the folder is selected first.
                if (!toSelect.IsFolder && toSelect.ParentFolderOrNull != null)
                {
                    toSelect.ParentFolderOrNull.SelectThisItem();
                }

                toSelect.SelectThisItem();
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await this.RefreshEverythingAsBusyOp();
        }

        private void ChkWrap_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateDescriptionTextWrapping();
        }

        private void UpdateDescriptionTextWrapping()
        {
            // IsChecked is bool?, so the indeterminate state (null) counts as no wrap.
            this.TxtDesc.TextWrapping = this.ChkWrap.IsChecked == true ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }
        #endregion
    }
}
