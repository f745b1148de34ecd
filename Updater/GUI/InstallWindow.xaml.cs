/*
 * Runs one install described by command-line arguments and shows its progress. A background task
 * calls IUpdater.Install, while each InstallingStateChanged event is passed to the UI thread to
 * set one status image per step. When the task ends, a continuation posts the success or failure
 * message and the full log to the window. The parameterless constructor only sets the idle state
 * the arguments constructor builds on.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using Updater.Engine;

namespace Updater.GUI
{
  /// <summary>
  /// Interaction logic for InstallWindow.xaml
  /// </summary>
  public partial class InstallWindow : Window
  {
    /// <summary>
    /// Also read at the end for its Logger, whose entries fill the log view.
    /// </summary>
    private IUpdater updater;
    /// <summary>
    /// Written by the worker task and read on the UI thread only from the continuation, which
    /// starts after the task has finished.
    /// </summary>
    private bool installResult;

    /// <summary>
    /// Loaded once from the application's resources and shared by every step image.
    /// </summary>
    private static class InstallImages
    {
      public static BitmapImage Compelete = new BitmapImage(new Uri("pack://application:,,,/Resources/complete.png"));
      public static BitmapImage Error = new BitmapImage(new Uri("pack://application:,,,/Resources/error.png"));
      public static BitmapImage Inprocess = new BitmapImage(new Uri("pack://application:,,,/Resources/inprocess.png"));
      public static BitmapImage None = new BitmapImage(new Uri("pack://application:,,,/Resources/undef.png"));
      public static BitmapImage Skipped = new BitmapImage(new Uri("pack://application:,,,/Resources/skipped.png"));
    }

    /// <summary>
    /// Stays null when the window is built without arguments; Window_Closing checks for that.
    /// </summary>
    private System.Threading.CancellationTokenSource cancelInstallTask;

    public InstallWindow()
    {
      InitializeComponent();

      installResult = false;
      // The log stays hidden until the install has finished.
      eLogExpander.Visibility = Visibility.Collapsed;
      cancelInstallTask = null;
    }

    public InstallWindow(string[] args)
      : this()
    {
        var uSetting = new UpdaterSettings(args);
        updater = UpdaterFactory.Create(uSetting);
        // Subscribed before the task starts so that no state change is missed.
        updater.InstallingStateChanged += Updater_InstallingStateChanged;

        cancelInstallTask = new System.Threading.CancellationTokenSource();

        // Install runs off the UI thread so the window keeps drawing; an exception escaping
        // Install is shown from the worker thread.
        var task = Task.Run(() =>
        {
          try 
          { 
            installResult = updater.Install(uSetting);
          }
          catch (Exception ex)
          {
            MessageBox.Show($"Exception: {ex.Message}" +
                $"StackTrace:{ex.StackTrace}"
                , "Updater Exception", MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }, cancelInstallTask.Token);

        lTitle.Content = $"Installing package: {uSetting.PackageId} (v{uSetting.Version})";

        // Runs when the task ends, whether or not it failed, and queues the result display on the
        // UI thread.
        var taskContinuation = task.ContinueWith((t) =>
        {
          try
          {
              this.Dispatcher.BeginInvoke(new UpdaterFinishedUIDelegate(UpdaterFinishedUI), updater);
            }
            catch(Exception ex)
            {
                MessageBox.Show($"Exception: {ex.Message}" +
                    $"StackTrace:{ex.StackTrace}"
                    , "Updater Exception", MessageBoxButton.OK, MessageBoxImage.Error);
          }                    
            
        }, cancelInstallTask.Token);
    }

    private void Updater_InstallingStateChanged(object sender, InstallingStateEventArgs e)
    {
      // Called on the installing thread; BeginInvoke queues the update without holding up Install.
      // Because the args object is shared, the queued call may already show later states.
      this.Dispatcher.BeginInvoke(new UpdateInstallStateDelegate(UpdateInstallState), e);
    }

    private delegate void UpdaterFinishedUIDelegate(IUpdater updater);
    private void UpdaterFinishedUI(IUpdater updater)
    {
      try
      {
        if (installResult)
        {
          lState.Content = "Installation successfully completed.";
        }
        else
        {
          lState.Content = "Installation failed. Intallation log cointans more details.";
        }

        // One log entry per line.
        LogView.Content = string.Join("\n", updater.Logger.Logs.Select(c => c.ToString()));
        eLogExpander.Visibility = Visibility.Visible;
      }
      catch (Exception ex)
      {
        MessageBox.Show($"Exception: {ex.Message}" +
            $"StackTrace:{ex.StackTrace}"
            , "Updater Exception", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private delegate void UpdateInstallStateDelegate(InstallingStateEventArgs e);
    /// <summary>
    /// Every step's image is set on each change, since the args carry the state of all steps.
    /// </summary>
    private void UpdateInstallState(InstallingStateEventArgs e)
    {
      try
      {
        UpdateInstallStateImg(e.WaitForOnParentExit, imgWaitParentExit);
        UpdateInstallStateImg(e.ForceReWrite, imgForceRewrite);
        UpdateInstallStateImg(e.CleanTargetFolder, imgCleanTarget);
        UpdateInstallStateImg(e.InstallingNuget, imgInstallPackage);
        UpdateInstallStateImg(e.ExecuteFileAfterInstall, imgExecuteAfterInstall);
      }
      catch (Exception ex)
      {
        MessageBox.Show($"Exception: {ex.Message}" +
            $"StackTrace:{ex.StackTrace}"
            , "Updater Exception", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Any state without a case of its own, such as the default, shows the undefined image with no
    /// tooltip.
    /// </summary>
    private void UpdateInstallStateImg(InstallingState state, Image imgControl)
    {
      switch (state)
      {
        case InstallingState.Complete:
          imgControl.Source = InstallImages.Compelete;
          imgControl.ToolTip = "Complete";
          break;
        case InstallingState.Error:
          imgControl.Source = InstallImages.Error;
          imgControl.ToolTip = "Error";
          break;
        case InstallingState.InProcess:
          imgControl.Source = InstallImages.Inprocess;
          imgControl.ToolTip = "In Progress";
          break;
        case InstallingState.Skipped:
          imgControl.Source = InstallImages.Skipped;
          imgControl.ToolTip = "Skipped";
          break;
        default:
          imgControl.Source = InstallImages.None;
          imgControl.ToolTip = null;
          break;
      }
    }

    private void logToClipboard_Click(object sender, RoutedEventArgs e)
    {
      // LogView only has content after the install has finished, when the expander holding this
      // button becomes visible.
      Clipboard.SetText(LogView.Content.ToString());
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // Cancelling keeps a task or continuation that has not started yet from running; an install
      // already under way keeps running.
      if (cancelInstallTask != null)
      {
        cancelInstallTask.Cancel();
      }
    }
  }
}
