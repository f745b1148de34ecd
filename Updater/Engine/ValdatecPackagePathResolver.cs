/*
 * Extends NuGet's default package path resolver so a package folder can be named by its id alone.
 * When ExcludeVersion is set, the id-and-version overload of GetPackageDirectory returns just the
 * id; otherwise it, like every other override here, returns the base class result unchanged.
 */
using NuGet;

namespace Updater.Engine
{
  class ValdatecPackagePathResolver : DefaultPackagePathResolver
  {
    /// <summary>
    /// Defaults to false, so versioned folder names are kept until a caller sets it.
    /// </summary>
    public bool ExcludeVersion { get; set; }

    public ValdatecPackagePathResolver(string path)
      : base(path)
    {
    }

    public ValdatecPackagePathResolver(IFileSystem fileSystem)
      : base(fileSystem)
    {
    }

    public ValdatecPackagePathResolver(string path, bool useSideBySidePaths)
       : base(path, useSideBySidePaths)
    {
    }

    public ValdatecPackagePathResolver(IFileSystem fileSystem, bool useSideBySidePaths)
      : base(fileSystem, useSideBySidePaths)
    {
    }

    public override string  GetPackageDirectory(string packageId, SemanticVersion version)
    {
      if (ExcludeVersion)
      {
        // Example: id Foo with version 1.2.0 gives Foo, so every version of Foo maps to the same
        // folder.
        return packageId;
      }
      else
      {
        return base.GetPackageDirectory(packageId, version);
      }
    }

    /// <summary>
    /// This and the overrides below only delegate to the base class.
    /// </summary>
    public override string GetInstallPath(IPackage package)
    {
      return base.GetInstallPath(package);
    }

    public override string GetPackageDirectory(IPackage package)
    {
      return base.GetPackageDirectory(package);
    }

    public override string GetPackageFileName(IPackage package)
    {
      return base.GetPackageFileName(package);
    }

    public override string GetPackageFileName(string packageId, SemanticVersion version)
    {
      return base.GetPackageFileName(packageId, version);
    }
  }
}
