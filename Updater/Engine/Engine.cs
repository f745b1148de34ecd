/*
 * Lists the package ids and versions in a NuGet repository and installs one package version into a
 * target folder. Install runs a fixed chain of steps (wait for the parent process, delete matching
 * nuspec files, delete the version's package folder, install, optional desktop shortcut, optional
 * launch), raising InstallingStateChanged as each step changes state. All raises pass one shared
 * args object that records every step's state. Success is judged by the absence of Error entries
 * in Logger, which the NuGet package manager also writes to. Public methods log exceptions and
 * return null or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Updater.Engine
{
    public class Engine : IUpdater
  {
    /// <summary>
    /// Created once from Url in the constructor; every listing and install reads from this
    /// repository.
    /// </summary>
    NuGet.IPackageRepository _repo;
    /// <summary>
    /// Collects this class's messages and, during Install, the package manager's; Install's result
    /// and the install window's log view read its Logs.
    /// </summary>
    public ValdatecLogger Logger { get; private set; }
    public string Url { get; private set; }

    public Engine(string url)
    {
      Url = url;
      Logger = new ValdatecLogger();
      _repo = NuGet.PackageRepositoryFactory.Default.CreateRepository(Url);
    }

    public NugetPackageInfo GetLastVersion(UpdaterSettings uSetting)
    {
      try
      {
        var lst = this.GetListOfVersions(uSetting);

        // No matching versions gives an info carrying only the package id, not null; null comes
        // back only when an exception was logged.
        if (!lst.Any())
        {
          return new NugetPackageInfo(uSetting.PackageId);
        }

        // GetListOfVersions sorts ascending by version, so the last entry is the highest allowed
        // one; with prereleases excluded, "1.2.0-beta" can never win over "1.1.0".
        return lst.Last();
      }
      catch (Exception ex) 
      {
        Logger.Log(NuGet.MessageLevel.Error, ex.Message, ex);
      }

      return null;
    }

    public ICollection<string> GetListOfPackages(UpdaterSettings uSetting)
    {
      try
      {
        var packages = _repo.GetPackages().AsEnumerable();

        if (!uSetting.AllowPreRelease)
        {
          packages = packages.Where(c => NuGet.PackageExtensions.IsReleaseVersion(c));
        }

        // Grouping by Id collapses the many versions of a package, so each id appears once in the
        // result.
        return packages
          .GroupBy(c => c.Id)
          .Select(c => c.Key)
          .ToList();
      }
      catch (Exception ex)
      {
        Logger.Log(NuGet.MessageLevel.Error, ex.Message, ex);
      }

      return null;

    }


    public ICollection<NugetPackageInfo> GetListOfVersions(UpdaterSettings uSetting)
    {
      try
      {
        var packages = NuGet.PackageRepositoryExtensions.FindPackagesById(_repo, uSetting.PackageId).AsEnumerable();

        if (!uSetting.AllowPreRelease)
        {
          packages = packages.Where(c => NuGet.PackageExtensions.IsReleaseVersion(c));
        }

        List<NugetPackageInfo> lst = new List<NugetPackageInfo>();
        // Sorting here by the package's version is what lets GetLastVersion take the last entry.
        foreach (var pck in packages.OrderBy(c => c.Version))
        {
          lst.Add(new NugetPackageInfo(pck));
        }

        return lst.ToList();
      }
      catch (Exception ex) 
      {
        Logger.Log(NuGet.MessageLevel.Error, ex.Message, ex);
      }

      return null;
    }


    public bool Install(UpdaterSettings uSetting)
    {
      try
      {
        // This one object is reused for the whole run; each step changes only its own field and
        // raises the event again. A handler that reads it later sees the latest values, not those
        // at the time of the raise.
        InstallingStateEventArgs eInstallingState = new InstallingStateEventArgs();

        // First raise, with every step still in its default state.
        OnInstallingStateChanged(eInstallingState);

        // A ParentProcessId of -1 means there is no process to wait for; otherwise nothing in the
        // target folder is touched until that process has exited.
        if (uSetting.ParentProcessId != -1)
        {
          eInstallingState.WaitForOnParentExit = InstallingState.InProcess;
          OnInstallingStateChanged(eInstallingState);

          // If the process is already gone the lookup throws; that is ignored and the step is
          // still reported Complete.
          try
          {
            Process pr = Process.GetProcessById(uSetting.ParentProcessId);
            pr.WaitForExit();
          }
          catch (Exception){}

          eInstallingState.WaitForOnParentExit = InstallingState.Complete;
        }
        else
        {
          eInstallingState.WaitForOnParentExit = InstallingState.Skipped;
        }
        OnInstallingStateChanged(eInstallingState);

        // The manager installs into TargetFolder and uses the custom path resolver for the names
        // of package folders and files; its messages go to Logger.
        NuGet.PackageManager manager = new NuGet.PackageManager(_repo,
            new ValdatecPackagePathResolver(uSetting.TargetFolder, true) { ExcludeVersion = uSetting.ExcludeVersion },
            new NuGet.PhysicalFileSystem(uSetting.TargetFolder));
        manager.Logger = Logger;

        // Cleared here so the Error checks after installing see only this run's messages,
        // including those from the deletion steps below.
        Logger.Clear();

        // pckgDir is the requested version's folder; nuspecNuget is only a file name, used below
        // as a search pattern across the whole target folder.
        var pckgDir = Path.Combine(uSetting.TargetFolder, manager.PathResolver.GetPackageDirectory(uSetting.PackageId, new NuGet.SemanticVersion(uSetting.Version)));
        var nuspecNuget = manager.PathResolver.GetPackageFileName(uSetting.PackageId, new NuGet.SemanticVersion(uSetting.Version));

        if (uSetting.ForceRewrite)
        {
          eInstallingState.ForceReWrite = InstallingState.InProcess;
          OnInstallingStateChanged(eInstallingState);

          // Every file with that name anywhere under TargetFolder is deleted, and the state is
          // raised after each file, so the last file decides the final state. With no matching
          // file the step stays InProcess.
          foreach (var nuspecFilePath in Directory.Exists(uSetting.TargetFolder) ? Directory.GetFiles(uSetting.TargetFolder, nuspecNuget, SearchOption.AllDirectories) : new string[0])
          {
            try
            {
              File.Delete(nuspecFilePath);
              Logger.Log(NuGet.MessageLevel.Info, "Nuspec files '{0}' was deleted", nuspecNuget);
              eInstallingState.ForceReWrite = InstallingState.Complete;
              OnInstallingStateChanged(eInstallingState);
            }
            catch (Exception)
            {
              Logger.Log(NuGet.MessageLevel.Error, "Nuspec file '{0}' can't be deleted", nuspecNuget);
              eInstallingState.ForceReWrite = InstallingState.Error;
              OnInstallingStateChanged(eInstallingState);
            }
          }
        }
        else
        {
          eInstallingState.ForceReWrite = InstallingState.Skipped;
          OnInstallingStateChanged(eInstallingState);
          Logger.Log(NuGet.MessageLevel.Info, "Deleting of nuspec '{0}' file was skipped.", nuspecNuget);
        }


        // Only the requested version's package folder is removed, not TargetFolder itself; a
        // folder that does not exist still counts as Complete.
        if (uSetting.CleanTargetFolder)
        {
          try
          {
                      eInstallingState.CleanTargetFolder = InstallingState.InProcess;
                    OnInstallingStateChanged(eInstallingState);
            if (Directory.Exists(pckgDir))
            {
              Directory.Delete(pckgDir, true);
            }
                        eInstallingState.CleanTargetFolder = InstallingState.Complete;
                        OnInstallingStateChanged(eInstallingState);
            Logger.Log(NuGet.MessageLevel.Info, "Target folder '{0}' was deleted", pckgDir);
          }
          catch (Exception)
          {
                        eInstallingState.CleanTargetFolder = InstallingState.Error;
            OnInstallingStateChanged(eInstallingState);
                        Logger.Log(NuGet.MessageLevel.Error, "Target folder '{0}' can't be deleted", pckgDir);
          }

        }
        else
        {
                    eInstallingState.CleanTargetFolder = InstallingState.Skipped;
          OnInstallingStateChanged(eInstallingState);
          Logger.Log(NuGet.MessageLevel.Info, "Deleting of target folder '{0}' was skipped", pckgDir);
        }


        eInstallingState.InstallingNuget = InstallingState.InProcess;
        OnInstallingStateChanged(eInstallingState);
        Logger.Log(NuGet.MessageLevel.Info, "Installing of package '{0}', version '{1}' starts", uSetting.PackageId, uSetting.Version);
        manager.SkipPackageTargetCheck = true;
        manager.InstallPackage(uSetting.PackageId, new NuGet.SemanticVersion(uSetting.Version));
        Logger.Log(NuGet.MessageLevel.Info, "Installing of package '{0}', version '{1}' finished", uSetting.PackageId, uSetting.Version);

        // A failed nuspec or folder deletion has already logged an Error, so the install step is
        // reported Error even when the package itself installed.
        var bInstalled = !Logger.Logs.Any(c => c.Level == MessageLevel.Error);
        eInstallingState.InstallingNuget = bInstalled ? InstallingState.Complete : InstallingState.Error;
        OnInstallingStateChanged(eInstallingState);

        bool bExecFile = !String.IsNullOrEmpty(uSetting.ExecuteFileAfterInstall);

        // ExecuteFileAfterInstall is a path relative to the package folder; the link name ends
        // with the version with dashes turned into spaces, so "2.0.0-rc1" gives "… 2.0.0 rc1".
        if (bInstalled && uSetting.CreateShortcut && bExecFile)
        {
          var appPath = Path.Combine(pckgDir, uSetting.ExecuteFileAfterInstall);
          string linkName = $"e-Forms Designer {uSetting.Version.Replace("-", " ")}";
          CreateDesktopShortcut(appPath, linkName);
          Logger.Log(NuGet.MessageLevel.Info, $"Desktop icon \"{linkName}\" has been created");
        }


        if (bInstalled && bExecFile)
        {
          eInstallingState.ExecuteFileAfterInstall = InstallingState.InProcess;
          OnInstallingStateChanged(eInstallingState);

          var uFile = Path.Combine(pckgDir, uSetting.ExecuteFileAfterInstall);
          Logger.Log(NuGet.MessageLevel.Info, $"File '{uFile}' should be executed");

          if (File.Exists(uFile))
          {
            Logger.Log(NuGet.MessageLevel.Info, $"File '{uFile}' executes");
            // Waits at most 10 seconds for the started program to become idle; the step is then
            // reported Complete either way.
            var pr = Process.Start(uFile, uSetting.ExecuteArgsAfterInstall);
            pr.WaitForInputIdle(10000);
            eInstallingState.ExecuteFileAfterInstall = InstallingState.Complete;
            OnInstallingStateChanged(eInstallingState);
          }
          else
          {
            eInstallingState.ExecuteFileAfterInstall = InstallingState.Error;
            OnInstallingStateChanged(eInstallingState);
            Logger.Log(NuGet.MessageLevel.Error, $"File '{uFile}' for executing doesn't exist");
          }
        }
        else
        {
          eInstallingState.ExecuteFileAfterInstall = InstallingState.Skipped;
          OnInstallingStateChanged(eInstallingState);
        }


        File.Delete(nuspecNuget);

        // Checked again so that errors logged by the launch step also make the result false.
        return !Logger.Logs.Any(c => c.Level == MessageLevel.Error);
      }
      catch (Exception ex) 
      {
        // Any exception ends the run at that point; later steps are not raised and the result is
        // false.
        Logger.Log(NuGet.MessageLevel.Error, ex.Message, ex);
      }

      return false;
    }


    /// <summary>
    /// Creates or reopens a .lnk file on the current user's desktop through the Windows Script Host
    /// shell object and saves it with the target file as target and icon, and the target's folder
    /// as the working directory.
    /// </summary>
    private void CreateDesktopShortcut(string filePath, string linkName)
    {

            IWshRuntimeLibrary.WshShell wsh = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
      string linkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"{linkName}.lnk");

            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(linkPath);
      shortcut.IconLocation = filePath;
      shortcut.TargetPath = filePath;
      shortcut.WorkingDirectory = Path.GetDirectoryName(filePath);
      shortcut.Save();
    }


    /// <summary>
    /// Raised synchronously on whatever thread runs Install; the install window runs it on a worker
    /// thread.
    /// </summary>
    public event EventHandler<InstallingStateEventArgs> InstallingStateChanged;
    protected virtual void OnInstallingStateChanged(InstallingStateEventArgs e)
    {
      InstallingStateChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Copies the running assembly into the temp folder, overwriting an earlier copy, and starts
    /// that copy with the settings turned into command-line arguments. This returns once the new
    /// process is idle, not when its install ends.
    /// </summary>
    public void InstallFromOtherProcess(UpdaterSettings uSettings)
    {
      try
      {
        Assembly ass = Assembly.GetExecutingAssembly();
        var temppath = Path.Combine(Path.GetTempPath(), Path.GetFileName(ass.Location));
        ProcessStartInfo prStartInfo = new ProcessStartInfo();

        prStartInfo.FileName = temppath;
        prStartInfo.Arguments = uSettings.ToArguments();

        File.Copy(ass.Location, temppath, true);

        Process.Start(prStartInfo).WaitForInputIdle();
      }
      catch (Exception ex)
      {
        Logger.Log(NuGet.MessageLevel.Error, ex.Message, ex);
      }
    }
  }

}
