/*
 * Holds plain data types for install step states and package identity, plus a factory that builds
 * the updater engine from a URL or from settings that carry one.
 */
using System;

namespace Updater.Engine
{
  public class InstallingStateEventArgs : EventArgs
  {
    public InstallingState WaitForOnParentExit;
    public InstallingState ForceReWrite;
    public InstallingState CleanTargetFolder;
    public InstallingState InstallingNuget;
    public InstallingState ExecuteFileAfterInstall;

    /// <summary>
    /// Every step starts at None, so a new instance reports no step as begun.
    /// </summary>
    public InstallingStateEventArgs()
    {
      WaitForOnParentExit = InstallingState.None;
      ForceReWrite = InstallingState.None;
      CleanTargetFolder = InstallingState.None;
      InstallingNuget = InstallingState.None;
      ExecuteFileAfterInstall = InstallingState.None;
    }
  }

  public class NugetPackageInfo
  {
    public string PackageId;
    public string Version;

    public NugetPackageInfo(string packageId)
    {
      this.PackageId = packageId;
      // With only an id known, Version stays null.
      Version = null;
    }
    public NugetPackageInfo(NuGet.IPackage package)
    {
      this.PackageId = package.Id;
      // ToFullString keeps the whole semantic version text, including any prerelease tag.
      Version = package.Version.ToFullString();
    }
  }

  public static class UpdaterFactory
  {
    public static IUpdater Create(string url)
    {
      return new Engine(url);
    }
    public static IUpdater Create(UpdaterSettings uSetting)
    {
      // Only the Url of the settings reaches the engine; other settings have no effect here.
      return Create(uSetting.Url);
    }
  }


}
