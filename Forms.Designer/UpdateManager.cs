/*
 * Checks a package feed for a newer build of the application and installs it. CheckVersion creates
 * one shared updater and settings object on first use and records the newest version the feed
 * reports. Update must follow a check that found a version; it asks the user, starts the install
 * in another process and shuts the application down. StartAsyncCheck runs both steps on a worker
 * thread when configuration enables updates.
 */
using Calrerix.Studio;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Properties;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Updater.Engine;

namespace Calrerix.Studio
{
    public static class UpdateManager
    {
        private const string NUGET_FEED_URL = "https://nuget.packages.example/";
        private const string DESIGNER_PKG_NAME = "e-Forms.Designer";
        private const string EXECUTE_PRG_NAME = "Forms.Designer.exe";

        private static IUpdater _updater;
        private static UpdaterSettings _updSettings;
        private static string _lastFoundVersion;


        /// <summary>
        /// true = version available for install
        /// </summary>
        /// <param name="allowPrerelease"></param>
        /// <returns></returns>
        public static bool CheckVersion(bool allowPrerelease)
        {
            // The settings and updater are built once and reused by later calls and by Update;
            // only AllowPreRelease changes per call. TargetFolder is the parent of the running
            // program's folder. The "Update" argument passed to the restarted program is what
            // App.IsUpgrade looks for.
            if (_updater == null)
            {
                _updSettings = new UpdaterSettings
                {
                    ExecuteFileAfterInstall = EXECUTE_PRG_NAME,
                    ExecuteArgsAfterInstall = "Update",
                    ExcludeVersion = false,
                    CleanTargetFolder = true,
                    Mode = UpdaterMode.GUI,
                    TargetFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName,
                    ForceRewrite = true,
                    PackageId = DESIGNER_PKG_NAME,
                    Url = NUGET_FEED_URL,
                    CreateShortcut = true
                };

                _updater = UpdaterFactory.Create(_updSettings);
            }

            _updSettings.AllowPreRelease = allowPrerelease;
            var ret = _updater.GetLastVersion(_updSettings);

            if (ret != null && !string.IsNullOrEmpty(ret.Version))
            {
                // The found version is kept even when it isn't newer, so Update can go ahead after
                // any check that returned a version.
                _lastFoundVersion = ret.Version;

                if (CompareVersions() > 0)
                {
                    // found new version
                    return true;
                }
            }

            return false;
        }


        private static int CompareVersions()
        {
            var vertoCheck = new VersionEx(_lastFoundVersion);
            var verCurrent = new VersionEx(StudioConfig.CurrentVersion, StudioConfig.CurrentVersionPrerelease);

            // The result is positive when the feed version is above the running version, and the
            // running version's prerelease tag is part of the comparison.
            return vertoCheck.CompareTo(verCurrent);
        }


        internal static void StartAsyncCheck()
        {
            if (!StudioConfig.VersionUpdateEnabled)
                return;

            // The task isn't awaited, so Update runs off the UI thread; that is why its shutdown
            // goes through the dispatcher.
            var task = System.Threading.Tasks.Task.Run(() =>
            {
                if (CheckVersion(StudioConfig.VersionUpdateAllowPrerelease))
                {
                    Update(null);
                }
            });
        }


        /// <summary>
        /// once CheckVersion() passed
        /// </summary>
        /// <param name="owner"></param>
        public static bool Update(Window owner)
        {
            if (_lastFoundVersion == null)
                throw new InvalidOperationException("No version found (yet)!");

            // Only an explicit No cancels, since the message box offers just Yes or No.
            if (AskToUpdateApp(owner) == MessageBoxResult.No)
                return false;

            _updSettings.Version = _lastFoundVersion;
            _updater.InstallFromOtherProcess(_updSettings);

            // Shutdown must run on the UI thread, and Update may be called from the worker task.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                System.Windows.Application.Current.Shutdown();
            }));

            return true;
        }

        internal static void ShowUptodate(Window owner)
        {
            MessageBox.Show(owner, Resources.MsgVersionUptodate, Resources.CaptionStudio,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }


        /// <summary>
        /// If there is a new version available - asks to update the system robustly
        /// </summary>
        private static MessageBoxResult AskToUpdateApp(Window owner)
        {
            var resp = string.Format(Resources.MsgNewVersion, _lastFoundVersion);
            if (owner != null)
            {
                return MessageBox.Show(owner, resp, "New Version", MessageBoxButton.YesNo, MessageBoxImage.Question);
            }
            else
            {
                return MessageBox.Show(resp, "New Version", MessageBoxButton.YesNo, MessageBoxImage.Question);
            }
        }

    }
}
