/*
 * Contract for the updater that UpdaterFactory returns: package and version queries plus install
 * calls, each taking an UpdaterSettings, with a logger and an install-state event.
 */
using System;
using System.Collections.Generic;

namespace Updater.Engine
{
    public interface IUpdater
    {
        ValdatecLogger Logger { get; }
        NugetPackageInfo GetLastVersion(UpdaterSettings uSetting);
        ICollection<NugetPackageInfo> GetListOfVersions(UpdaterSettings uSetting);
        bool Install(UpdaterSettings uSetting);
        void InstallFromOtherProcess(UpdaterSettings uSetting);
        ICollection<string> GetListOfPackages(UpdaterSettings uSetting);
        event EventHandler<InstallingStateEventArgs> InstallingStateChanged;
    }
}
