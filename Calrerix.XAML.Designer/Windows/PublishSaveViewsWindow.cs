/*
 * Runs a batch of form views through the form server, saving or publishing each one in turn and
 * recording a result for each item. When the window loads it creates the design service client.
 * StartPublishSave then drains the PublishSaveContext on a worker thread, and FinishPublishSave
 * sets Success, updates the context and turns the Cancel button into Close. _workCTS is the signal
 * shared between them: while it is set and not yet cancelled, closing the window cancels the work
 * instead of closing, and FinishPublishSave clears it so the next close goes through.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Documents;

using System.ComponentModel;

using Calrerix.Forms.Render.FormServer;
using Calrerix.XAML.Designer.Data;

namespace Calrerix.XAML.Designer.Windows
{
    public partial class PublishSaveViewsWindow : Window
    {
        /// <summary>
        /// Created lazily by CreateFormServerClient and reused for every item in the batch.
        /// </summary>
        private IFSDesignService _fsds = null;
        /// <summary>
        /// Non-null only while a batch is running; both OnClosing and the worker loop read it.
        /// </summary>
        private CancellationTokenSource _workCTS = null;

        private PublishSaveContext _dataContext;
        private readonly bool _isPublish;

        /// <summary>
        /// Stays null until FinishPublishSave runs, and after a cancel; true when every item
        /// succeeded, false when at least one failed.
        /// </summary>
        public bool? Success { get; private set; }

        //
        // Constructor & window events
        //

        public PublishSaveViewsWindow(IList<PublishSaveViewItem> views, string formName, bool isPublish)
        {
            InitializeComponent();

            Title = isPublish ? "Publishing form View..." : "Saving form Views...";
            _isPublish = isPublish;

            _dataContext = new PublishSaveContext(views, formName);
            this.DataContext = _dataContext;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // handling closing of the window explicitly by user

            CancellationTokenSource cts = _workCTS;
            // The first close while work is running only requests cancellation and keeps the
            // window open; the worker then reports the cancel and clears _workCTS, so a later
            // close proceeds.
            if (cts != null && !cts.IsCancellationRequested)
            {
                cts.Cancel();
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Shows the exception and returns false if the service cannot be created, which makes
        /// Window_Loaded close the dialog without starting work.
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

        //
        // Publish/save directly from designer's app
        //

        private async void StartPublishSave()
        {
            // Reset comes before Count is read, so the count reflects the freshly reset context;
            // an empty batch finishes at once with zero errors, giving Success true.
            _dataContext.Reset();
            if (_dataContext.Count == 0)
            {
                FinishPublishSave(0);
                return;
            }

            _workCTS = new CancellationTokenSource();
            // run the work asynchronously indeed, not synchronously back on the UI Thread
            await Task.Run(async () =>
            {
                // Declared outside the try so the outer cancel handler can mark the item that was
                // in progress.
                PublishSaveViewItem viewItem = null;
                try
                {
                    PublishSaveContext data = _dataContext;
                    int errors = 0;
                    // Next hands out items until it yields null, which ends the loop.
                    while ( (viewItem = data.Next()) != null )
                    {
                        // prepare Data strings beforehand
                        if (viewItem.XAML != null)
                        {
                            // The XAML is serialized into the template's Data string before the
                            // call and then cleared, so the check skips serialization if this item
                            // comes up again.
                            viewItem.Template.Data = viewItem.XAML.OuterXml;
                            viewItem.XAML = null;
                        }
                        // make call
                        try
                        {
                            // Cancellation is checked before each server call, so a close request
                            // stops the batch between items and marks the next one Canceled.
                            if (_workCTS != null && _workCTS.IsCancellationRequested)
                            {
                                viewItem.Result.Text = "Canceled";
                                FinishPublishSave(-1);
                                return;
                            }
                            CancellationToken cancel = _workCTS?.Token ?? CancellationToken.None;
                            if (! _isPublish)
                            {
                                viewItem.Result.Text = "Saving...";
                                // The template returned by the server replaces the item's copy,
                                // and Step advances progress only after the call completes without
                                // throwing.
                                viewItem.Template = await _fsds.SaveFormTemplateAsync(viewItem.Template, cancel);
                                data.Step(1);
                            }
                            else
                            {
                                viewItem.Result.Text = "Publishing...";
                                viewItem.Template = await _fsds.PublishFormTemplateAsync(viewItem.Template, cancel);
                                data.Step(1);
                            }
                            viewItem.Result.Text = "Success";
                        }
                        catch (OperationCanceledException) when (_workCTS != null && _workCTS.IsCancellationRequested)
                        {
                            // Only a cancel from this window's token is rethrown to the outer
                            // handler, which ends the batch with -1; any other
                            // OperationCanceledException falls to the handler below and counts as
                            // an item error.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // A failed item does not stop the batch; its exception text is kept in
                            // Details for ResultHyperlink_Click to show.
                            viewItem.Result.Text = null;
                            viewItem.Result.Error = "Error(s)...";
                            viewItem.Result.Details = ex.ToString();
                            errors++;
                        }
                    }
                    FinishPublishSave(errors);
                }
                catch (OperationCanceledException)
                {
                    viewItem.Result.Text = "Canceled";
                    FinishPublishSave(-1);
                }
            }
            , _workCTS.Token);
        }

        private void FinishPublishSave(int errors)
        {
            // -1 gives null, 0 gives true, and any positive count such as 2 gives false.
            Success = errors == -1 ? (bool?)null : errors == 0 ? true : false;
            // finish the context (UI)
            _dataContext.Finish(errors);
            // also set button caption to "Close" and set IsDefault on this button
            this.Dispatcher.Invoke( () =>
            {
                // Goes through the Dispatcher because this method is also called from the worker
                // thread and the button belongs to the UI thread.
                btnCancel.Content = "Close";
                btnCancel.IsDefault = true;
            });
            // Clearing the source lets OnClosing allow the next close.
            _workCTS = null;
        }

        //
        // UI handling methods
        //

        private void ResultHyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink link)
            {
                PublishSaveViewItem viewItem = link.DataContext as PublishSaveViewItem;
                // Details is set only for failed items, so clicking the link of a successful item
                // shows nothing.
                if (viewItem.Result != null && viewItem.Result.Details != null)
                {
                    // show info popup
                    XamlProjectAddin.StudioSandbox.ShowMessage(
                        "Details of the error:" + Environment.NewLine + Environment.NewLine + viewItem.Result.Details,
                        viewItem.Result.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!CreateFormServerClient())
            {
                // Setting DialogResult closes the dialog with Success still null, since no service
                // client exists to do the work.
                DialogResult = true;
                return;
            }
            
            StartPublishSave();
        }
    }
}
