/*
 * Runs application-wide startup and last-chance error handling. OnStartup registers an event log
 * source and enables TLS 1.1 to 1.3 for outgoing connections. When configuration marks an upgrade
 * as pending, it also upgrades settings and add-ins. Unhandled UI-thread exceptions are marked
 * handled so the process keeps running. Property-setter failures go to the property view; all
 * others are logged and shown modally above the innermost open dialog.
 */
using System;
using System.Linq;
using System.Windows;

namespace Calrerix.Studio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string NS_LOG_SOURCE_NAME = "e-Forms Designer";

        internal static MainWnd CurrentMainWindow
        {
            get
            {
                // Null when no Application is running or no MainWnd is open.
                return System.Windows.Application.Current?.Windows.OfType<MainWnd>().FirstOrDefault();
            }
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                // Creating an event log source usually needs administrative rights, so a failure
                // is ignored. ShowException later writes to the same source and ignores failures
                // the same way.
                if (!System.Diagnostics.EventLog.SourceExists(NS_LOG_SOURCE_NAME))
                    System.Diagnostics.EventLog.CreateEventSource(NS_LOG_SOURCE_NAME, "Application");
            }
            catch
            {
                // suppress if no permission
            }

            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls11 |
                System.Net.SecurityProtocolType.Tls12 |
                System.Net.SecurityProtocolType.Tls13;

            // Add-ins are upgraded once with true, then again with a flag that is true when the
            // PluginsPathV92 folder does not exist yet.
            if (Core.Configuration.StudioConfig.IsUpgradeNeeded)
            {
                Calrerix.Studio.Core.PluginsManager.Log("Upgrade starting...");
                Core.Configuration.StudioConfig.Upgrade();
                Core.Configuration.StudioConfig.IsUpgradeNeeded = false;

                if (Core.Configuration.StudioConfig.IsClickOnceInstall)
                {
                    Core.PluginsManager.Log("Upgrade ClickOnce continues...");
                    Projects.ProjectTypeManager.UpgradeAddins(true);

                    Core.PluginsManager.Log("Checking/Recreating Plugins folder...");
                    var pluginsPathFirstRun = !System.IO.Directory.Exists(Core.PluginsManager.PluginsPathV92);
                    Projects.ProjectTypeManager.UpgradeAddins(pluginsPathFirstRun);
                }
                
                // UpdateManager passes the "Update" argument when it restarts the program after
                // installing.
                if (IsUpgrade(e.Args))
                {
                    Core.PluginsManager.Log("Upgrade Nuget continues...");
                    Core.Debugging.DebugWindow.WriteLine("App upgrade Started");
                }
            }
            Core.Debugging.DebugWindow.WriteLine("APP Start");
        }


        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (!e.Handled)
            {
                // Marking the event handled stops WPF from terminating the application.
                e.Handled = true;

                bool handled = false;
                var wnd = this.Windows.OfType<MainWnd>().FirstOrDefault();

                if (wnd != null)
                {
                    wnd.ModalProcessEnd();

                    var propWindow = wnd._contProperties.thePropsView;
                    if (propWindow != null)
                    {
                        // Matching on the full exception text, stack trace included, picks out
                        // failures thrown while a property value was being set. Those are shown in
                        // the property view instead of the error window.
                        var ex = e.Exception.ToString();

                        // check for common exceptions
                        if (ex.Contains("WPG.Data.Property.set_Value"))
                        {
                            propWindow.ShowPropertyException(e.Exception);
                            handled = true;
                        }

                    }
                }

                if (!handled)
                    ShowException(e.Exception);
            }
        }

        private void ShowException(Exception ex)
        {
            try
            {
                System.Diagnostics.EventLog.WriteEntry(NS_LOG_SOURCE_NAME, ex.ToString(),
                   System.Diagnostics.EventLogEntryType.Error);
            }
            catch
            {
                // suppress if no permission
            }

            var wnd = CurrentMainWindow;
            if (wnd != null)
                wnd.Cursor = null;

            var status = wnd as Core.IStudioSandbox;
            status?.ClearStatus(Core.EStatusItem.Main);

            // The error window is owned by the innermost modal window, so it appears above any
            // dialog open at the time. The owner is set only after the main window has loaded.
            var owner = GetOwnerWindow(wnd);
            var wndException = new Windows.ExceptionWindow();
            if (wnd != null && wnd.IsLoaded)
                wndException.Owner = owner;
            wndException.Exception = ex;
            wndException.ShowDialog();
        }

        private Window GetOwnerWindow(Window ownerWindow)
        {
            if (ownerWindow == null)
                return null;

            // find an opened modal window for that owner (if any)
            foreach (Window window in ownerWindow.OwnedWindows)
            {
                // IsModal returns null when the private flag can't be read, and comparing with
                // true treats that as not modal. Recursion follows the first modal owned window
                // down to the deepest one.
                if (window.IsModal() == true)
                    return GetOwnerWindow(window);
            }

            return ownerWindow;
        }


        private bool IsUpgrade(string[] args)
        {
            // Matches the exact text Update, case-sensitive.
            return args.Any(arg => string.Equals(arg, "Update"));
        }

    }
}
