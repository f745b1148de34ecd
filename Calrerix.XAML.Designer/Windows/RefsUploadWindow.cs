/*
 * Uploads a list of assembly files to the form server as runtime libraries, showing live progress
 * in a grid, a byte-based progress bar and a percentage text. Window_Loaded creates the design
 * service client and calls StartUpload. StartUpload sizes the files, obtains a token through the
 * JWT login flow when the non-legacy service is used, and then uploads the files one by one on a
 * worker thread. The worker reports each item through SetUploadItem, advances the bar with
 * StepPercentage and ends with FinishUpload, each of which marshals to the UI thread through the
 * Dispatcher. _workCTS links the worker to OnClosing, so closing during an upload cancels it
 * first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.IO;
using System.ComponentModel;

using Calrerix.Studio.Core;
using Calrerix.Forms.Render.FormServer;
using Calrerix.Forms.Render.FormServer.Data;
using Calrerix.XAML.Designer.Data;
using Calrerix.XAML.Designer.Options;

namespace Calrerix.XAML.Designer.Windows
{
    public partial class RefsUploadWindow : Window
    {
        /// <summary>
        /// Set only while the worker is running; cleared by FinishUpload or by the first close
        /// request.
        /// </summary>
        CancellationTokenSource _workCTS = null;
        private IFSDesignService _fsds = null;

        /// <summary>
        /// Must be assigned before the window loads; null or an empty list produces a single
        /// "Nothing to upload..." row.
        /// </summary>
        public IList<AssemblyItem> References { get; set; }

        public RefsUploadWindow()
        {
            InitializeComponent();

            // set window icon
            Image ico = this.Resources["IcoUpload"] as Image;
            // Expects the IcoUpload resource to be an Image; its Source becomes the window icon.
            this.Icon = ico.Source;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // handling closing of the window explicitly by user

            CancellationTokenSource cts = _workCTS;
            // The first close during an upload cancels it and keeps the window open; clearing
            // _workCTS here means a second close is not intercepted, while the worker still sees
            // the request through the token it captured.
            if (cts != null && !cts.IsCancellationRequested)
            {
                cts.Cancel();
                _workCTS = null;
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// On failure the exception is shown and false is returned, so Window_Loaded closes the
        /// dialog instead of uploading.
        /// </summary>
        private bool CreateFormServerClient()
        {
            try
            {
                if (_fsds == null)
                    _fsds = FormServerServices.CreateDesignService();
            }
            catch (Exception ex)
            {
                XamlProjectAddin.StudioSandbox.ShowException(ex);
                return false;
            }

            return true;
        }

        private void InitControls()
        {
            txtCount.Text = References.Count.ToString();
            txtName.Text = "";
            long totalLength = 0;
            foreach (AssemblyItem item in References)
            {
                // Files that do not exist count as zero bytes, so Maximum is the sum of the
                // existing files' sizes; for example, files of 1500 and 500 bytes plus one missing
                // file give Maximum 2000.
                FileInfo info = new FileInfo(item.GetFullPath());
                long length = info.Exists ? info.Length : 0;
                totalLength += length;
                item.Size = length;
            }
            prgs.Minimum = 0;
            prgs.Maximum = totalLength;
        }

        private async void StartUpload()
        {
            // check if References items are null or Empty
            if (References == null || References.Count == 0)
            {
                dgResults.Items.Add(
                    new AssemblyItem() { Name = "Nothing to upload..." });
                // An empty list still finishes as a success, so the Close caption and the 100%
                // text are set.
                FinishUpload(0);
                return;
            }

            InitControls();

            // check if needed to authenticate; no need if using legacy auth mode
            if (!FormsDesignerOptions.LegacyFormServerService && !Calrerix.Forms.Render.FormServer.Security.JwtTokenManager.HasValidToken())
            {
                // ForceAuthUI is awaited on the UI thread with this window as owner, before any
                // upload starts.
                var tokenResult = await 
                    Calrerix.Forms.Render.FormServer.Security.JwtTokenManager.ForceAuthUI(this, null);

                if (tokenResult.IsUserCanceled)
                {
                    // Пользователь отменил аутентификацию - выходим без сообщения об ошибке
                    dgResults.Items.Add(
                        new AssemblyItem { Name = "Authentication canceled..." });
                    // These returns happen before _workCTS is created, so a later close is not
                    // intercepted by OnClosing.
                    return;
                }
                else if (tokenResult.IsError)
                {
                    // Ошибка аутентификации - показываем понятное сообщение
                    dgResults.Items.Add(
                        new AssemblyItem
                        {
                            Name = "Authentication error...",
                            Result = new AssemblyItem.UploadResult { Text = "Details...", Error = tokenResult.Error }
                        });
                    return;
                }
            }

            // work on a thread
            _workCTS = new CancellationTokenSource();
            // The token is captured in a local so the worker keeps observing cancellation after
            // OnClosing clears the field.
            CancellationToken workToken = _workCTS.Token;
            await Task.Run(() =>
            {
                int errors = 0;
                // Items are uploaded one after another; each row is added to the grid before its
                // upload, so it shows Uploading... while it runs.
                for (int index = 0; index < References.Count; index++)
                {
                    AssemblyItem assmItem = References[index];
                    assmItem.Result = new AssemblyItem.UploadResult() { Text = "Uploading..." };
                    SetUploadItem(index, assmItem);
                    try
                    {
                        // Checked before opening the file and again before the server call, so a
                        // cancel stops the batch before the next upload begins.
                        if (workToken.IsCancellationRequested)
                        {
                            assmItem.Result.Text = "Canceled";
                            FinishUpload(-1);
                            return;
                        }

                        // The file stays open for the whole upload and is closed when the call
                        // finishes or throws.
                        using (FileStream stream = File.OpenRead(assmItem.GetFullPath()))
                        {
                            // prepare runtime library name
                            string libName = PrepareLibName(assmItem.Name);

                            if (workToken.IsCancellationRequested)
                            {
                                assmItem.Result.Text = "Canceled";
                                FinishUpload(-1);
                                return;
                            }

                            CancellationToken token = workToken;
                            var task = _fsds.UploadRuntimeLibraryAsync(libName, stream, token);
                            // Waiting with the token makes a cancel throw
                            // OperationCanceledException while blocked, which the handler below
                            // reports as Canceled.
                            task.Wait(token);
                            // Completed marks success; Failed and InvalidName clear Text, set
                            // Error and Details, and count as errors.
                            switch (task.Result.State)
                            {
                                case UploadReferenceState.Completed:
                                    assmItem.Result.Text = "Success";
                                    break;
                                case UploadReferenceState.Failed:
                                    assmItem.Result.Error = "Failed...";
                                    assmItem.Result.Text = null;
                                    assmItem.Result.Details = task.Result.ErrorMsg;
                                    errors++;
                                    break;
                                case UploadReferenceState.InvalidName:
                                    assmItem.Result.Error = "Invalid name...";
                                    assmItem.Result.Text = null;
                                    assmItem.Result.Details = "Assembly name contains invalid character(s)";
                                    errors++;
                                    break;
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Any OperationCanceledException, including one thrown by Wait, ends the
                        // whole upload as cancelled.
                        assmItem.Result.Text = "Canceled";
                        FinishUpload(-1);
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions, such as File.OpenRead failing on a missing file, mark
                        // only this item as failed, and the loop moves on.
                        assmItem.Result.Text = null;
                        assmItem.Result.Error = "Error(s)...";
                        assmItem.Result.Details = ex.ToString();
                        errors++;
                    }
                    // Reached after a success or a per-item error, so failed files still advance
                    // the bar by their size.
                    StepPercentage(assmItem.Size);
                }
                // Reached only when no cancel occurred; errors holds the number of failed items.
                FinishUpload(errors);
            }
            , _workCTS.Token);
        }

        /// <summary>
        /// A name whose parts yield no Directory is returned unchanged; otherwise the result joins
        /// BaseName, LinkPart, Directory and Extension with dots, in that order.
        /// </summary>
        private string PrepareLibName(string name)
        {
            FileParts parts = new FileParts(name);
            if (string.IsNullOrEmpty(parts.Directory))
                return name;
            return $"{parts.BaseName}.{parts.LinkPart}.{parts.Directory}.{parts.Extension}";
        }

        private void FinishUpload(int errorCount)
        {
            AssemblyItem assmItem = new AssemblyItem();
            // -1 means cancelled, 0 means success and any positive count means errors; the
            // matching text is added as the last grid row.
            switch (errorCount)
            {
                case -1:
                    assmItem.Name = "Canceled by user.";
                    break;
                case 0:
                    assmItem.Name = "Finished successfully.";
                    break;
                default:            // > 0
                    assmItem.Name = "Finished with errors.";
                    break;
            }
            // Runs on the UI thread because this method is also called from the worker thread.
            this.Dispatcher.Invoke(() =>
            {
                dgResults.Items.Add(assmItem);
                txtName.Text = null;
                // also set button caption to "Close" and set IsDefault on this button
                btnCancel.Content = "Close";
                btnCancel.IsDefault = true;
                // = 100% unless canceled
                if (errorCount >= 0)
                    txtPercent.Text = "100%";
            });
            // Clearing the source lets the next close request pass through OnClosing.
            _workCTS = null;
        }

        private void StepPercentage(double offset)
        {
            // Adds a file's size to the bar and shows Value as a percentage of Maximum; with
            // Maximum 2000 and Value 500 that is 500 / 20 = 25, shown as 25.00%. The cap at 99.99
            // leaves 100% to FinishUpload.
            this.Dispatcher.Invoke(() =>
            {
                // set progress bar value
                prgs.Value += offset;
                // set progress bar percentage
                double perc = prgs.Value / (prgs.Maximum / 100);
                // not showing 100% till literally finish
                if (perc >= 100) perc = 99.99;
                // show the text
                txtPercent.Text = string.Format("{0:0.00}%", perc);
            });
        }

        private void SetUploadItem(int index, AssemblyItem assmItem)
        {
            // index is zero-based, so the counter shows index + 1; the item is added as a grid row
            // whose Result the worker keeps updating afterwards.
            this.Dispatcher.Invoke(() =>
            {
                txtNumber.Text = (index+1).ToString();
                txtName.Text = assmItem.Name;
                dgResults.Items.Add(assmItem);
            });
        }

        //
        // UI handling methods
        //

        private void ResultHyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink link)
            {
                AssemblyItem assmItem = link.DataContext as AssemblyItem;
                // Only rows that carry Details open the popup; the error text serves as its
                // caption.
                if (assmItem.Result != null && assmItem.Result.Details != null)
                {
                    // show info popup
                    XamlProjectAddin.StudioSandbox.ShowMessage(
                        "Details of the error:" + Environment.NewLine + Environment.NewLine + assmItem.Result.Details,
                        assmItem.Result.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!CreateFormServerClient())
            {
                // Setting DialogResult closes the dialog when the service client cannot be
                // created, so no upload starts.
                DialogResult = true;
                return;
            }

            StartUpload();
        }
    }
}
