/*
 * Drives the updater engine against a local NuGet folder feed that FeedFixture builds once and
 * shares across every test in UpdaterTests. Each test takes a fresh target folder from NewTarget,
 * so installs never see each other's files. Settings gives each test an UpdaterSettings pointing
 * at the feed. The tests cover install folder layout, failure reporting, version listing with and
 * without prereleases, cleaning and forced reinstall, and the round trip of command-line
 * arguments. Others run InstallCmd in-process or Updater.exe as a separate process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NuGet;
using Updater.Engine;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>A local folder feed with Demo.App 1.0.0, 1.1.0 and 1.2.0-beta1, made with NuGet's own package builder.</summary>
    public sealed class FeedFixture : IDisposable
    {
        /// <summary>
        /// A new Guid per fixture keeps concurrent or leftover runs from sharing a folder.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "calrerix-updater-" + Guid.NewGuid().ToString("N"));
        public string Feed => Path.Combine(Root, "feed");

        public FeedFixture()
        {
            Directory.CreateDirectory(Feed);
            // 1.2.0-beta1 is the only prerelease, which the listing test relies on when switching
            // AllowPreRelease.
            foreach (var version in new[] { "1.0.0", "1.1.0", "1.2.0-beta1" })
            {
                // Each readme holds its own version text, so a test can tell which package was
                // unpacked.
                var content = Path.Combine(Root, "readme-" + version + ".txt");
                File.WriteAllText(content, "Demo " + version);
                var builder = new PackageBuilder { Id = "Demo.App", Version = new SemanticVersion(version), Description = "Demo" };
                builder.Authors.Add("Calrerix");
                builder.Files.Add(new PhysicalPackageFile { SourcePath = content, TargetPath = "readme.txt" });
                // Packages are named Id.Version.nupkg in the feed folder.
                using (var stream = File.Create(Path.Combine(Feed, "Demo.App." + version + ".nupkg")))
                    builder.Save(stream);
            }
        }

        public string NewTarget()
        {
            var target = Path.Combine(Root, "target-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(target);
            return target;
        }

        public UpdaterSettings Settings(string version, string target) =>
            new UpdaterSettings { Url = Feed, PackageId = "Demo.App", Version = version, TargetFolder = target };

        public void Dispose()
        {
            // An IOException during cleanup is swallowed, so a locked file leaves the folder
            // behind instead of failing the run.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    public class UpdaterTests : IClassFixture<FeedFixture>
    {
        private readonly FeedFixture _feed;

        public UpdaterTests(FeedFixture feed)
        {
            _feed = feed;
        }

        /// <summary>
        /// Updater.exe is expected next to the test assembly in the application base directory.
        /// </summary>
        private static string UpdaterExe =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe");

        [Fact]
        public void InstallPutsThePackageFilesInAVersionedFolder()
        {
            var target = _feed.NewTarget();
            var settings = _feed.Settings("1.1.0", target);
            var updater = UpdaterFactory.Create(settings);

            // The joined logs become the failure message, showing why an install returned false.
            Assert.True(updater.Install(settings), string.Join("\n", updater.Logger.Logs));
            // By default files land in target/Id.Version/, here Demo.App.1.1.0.
            Assert.Equal("Demo 1.1.0", File.ReadAllText(Path.Combine(target, "Demo.App.1.1.0", "readme.txt")));
        }

        [Fact]
        public void InstallWithExcludeVersionUsesTheBarePackageFolder()
        {
            var target = _feed.NewTarget();
            var settings = _feed.Settings("1.0.0", target);
            settings.ExcludeVersion = true;

            Assert.True(UpdaterFactory.Create(settings).Install(settings));
            Assert.True(File.Exists(Path.Combine(target, "Demo.App", "readme.txt")));
            // ExcludeVersion drops the version from the folder name, and no versioned folder is
            // made beside it.
            Assert.False(Directory.Exists(Path.Combine(target, "Demo.App.1.0.0")));
        }

        [Fact]
        public void InstallOfAVersionTheFeedLacksFails()
        {
            var settings = _feed.Settings("9.9.9", _feed.NewTarget());
            var updater = UpdaterFactory.Create(settings);

            Assert.False(updater.Install(settings));
            // A missing version is reported both by the false return and by an Error-level log
            // that names the requested version.
            Assert.Contains(updater.Logger.Logs, l => l.Level == Updater.Engine.MessageLevel.Error && l.Message.Contains("9.9.9"));
        }

        [Fact]
        public void ConsoleInstallOfAVersionTheFeedLacksReportsTheFailure()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Arguments are positional: mode flag, feed, package id, version, target folder,
                // then three booleans, the same order RunAlone passes to the executable.
                new Updater.CMD.InstallCmd().RunInstall(new[] { "-c", _feed.Feed, "Demo.App", "9.9.9", _feed.NewTarget(), "False", "False", "False" });
            }
            finally
            {
                // Console.Out is restored in finally so later tests write to the real console even
                // if RunInstall throws.
                Console.SetOut(console);
            }

            Assert.Contains("Instalation failed", output.ToString());
            Assert.DoesNotContain("Instalation finished", output.ToString());
        }

        [Fact]
        public void ForcedInstallIntoATargetFolderNotYetMadeSucceeds()
        {
            // The "new" subfolder does not exist yet, so the install itself has to create the
            // target folder.
            var target = Path.Combine(_feed.NewTarget(), "new");
            var settings = _feed.Settings("1.0.0", target);
            settings.ForceRewrite = true;
            var updater = UpdaterFactory.Create(settings);

            Assert.True(updater.Install(settings), string.Join("\n", updater.Logger.Logs));
            Assert.True(File.Exists(Path.Combine(target, "Demo.App.1.0.0", "readme.txt")));
        }

        [Fact]
        public void VersionsAndLastVersionFollowThePrereleaseSwitch()
        {
            var settings = _feed.Settings(null, null);
            var updater = UpdaterFactory.Create(settings);

            // Without AllowPreRelease, 1.2.0-beta1 is left out of both the list and the last
            // version. The list comes back in ascending order.
            Assert.Equal(new[] { "1.0.0", "1.1.0" }, updater.GetListOfVersions(settings).Select(v => v.Version));
            Assert.Equal("1.1.0", updater.GetLastVersion(settings).Version);

            settings.AllowPreRelease = true;
            Assert.Equal(new[] { "1.0.0", "1.1.0", "1.2.0-beta1" }, updater.GetListOfVersions(settings).Select(v => v.Version));
            Assert.Equal("1.2.0-beta1", updater.GetLastVersion(settings).Version);
        }

        [Fact]
        public void LastVersionOfAnUnknownPackageHasNoVersion()
        {
            var settings = _feed.Settings(null, null);
            settings.PackageId = "No.Such.Package";

            var last = UpdaterFactory.Create(settings).GetLastVersion(settings);

            Assert.Equal("No.Such.Package", last.PackageId);
            // An unknown package yields an entry with the id kept and a null version, not a null
            // result or an exception.
            Assert.Null(last.Version);
        }

        [Fact]
        public void ListOfPackagesNamesEachPackageOnce()
        {
            var settings = _feed.Settings(null, null);

            // Three packages share one id, and the id appears once.
            Assert.Equal(new[] { "Demo.App" }, UpdaterFactory.Create(settings).GetListOfPackages(settings));
        }

        [Fact]
        public void CleanTargetFolderRemovesWhatThePackageFolderHeld()
        {
            var target = _feed.NewTarget();
            // A stale file is planted in the exact folder the 1.0.0 install will write to.
            var stale = Path.Combine(target, "Demo.App.1.0.0", "stale.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(stale));
            File.WriteAllText(stale, "old");
            var settings = _feed.Settings("1.0.0", target);
            settings.CleanTargetFolder = true;

            Assert.True(UpdaterFactory.Create(settings).Install(settings));
            Assert.False(File.Exists(stale));
            Assert.True(File.Exists(Path.Combine(target, "Demo.App.1.0.0", "readme.txt")));
        }

        [Fact]
        public void ForceRewriteInstallsAgainWhatIsAlreadyInstalled()
        {
            var target = _feed.NewTarget();
            var settings = _feed.Settings("1.0.0", target);
            Assert.True(UpdaterFactory.Create(settings).Install(settings));

            var again = UpdaterFactory.Create(settings);
            Assert.True(again.Install(settings));
            // A second unforced install still returns true and only logs that the package is
            // already installed.
            Assert.Contains(again.Logger.Logs, l => l.Message.Contains("already installed"));

            settings.ForceRewrite = true;
            var forced = UpdaterFactory.Create(settings);
            var states = new List<InstallingState>();
            // The handler collects e.ForceReWrite from each event, and the test expects
            // InstallingState.Complete among the collected values.
            forced.InstallingStateChanged += (s, e) => states.Add(e.ForceReWrite);
            Assert.True(forced.Install(settings));
            Assert.Contains(InstallingState.Complete, states);
            Assert.DoesNotContain(forced.Logger.Logs, l => l.Message.Contains("already installed"));
            Assert.Contains(forced.Logger.Logs, l => l.Message.StartsWith("Successfully installed"));
        }

        [Fact]
        public void ArgumentsRoundTripToTheStartedUpdater()
        {
            var settings = new UpdaterSettings
            {
                Url = "/feed", PackageId = "Demo.App", Version = "1.1.0", TargetFolder = @"C:\Apps\",
                ExcludeVersion = true, CleanTargetFolder = true, ForceRewrite = false, Mode = UpdaterMode.GUI,
                ExecuteFileAfterInstall = "Forms.Designer.exe", ExecuteArgsAfterInstall = "Update", CreateShortcut = true
            };

            // Splits the argument string the way a command line is split: a quoted run is taken
            // without its quotes, and otherwise any run of non-space characters.
            var args = Regex.Matches(settings.ToArguments(), "\"([^\"]*)\"|(\\S+)")
                .Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            var parsed = new UpdaterSettings(args);

            Assert.Equal("-g", args[0]);
            // Position 10 holds the id of the process that called ToArguments.
            Assert.Equal(Process.GetCurrentProcess().Id.ToString(), args[10]);
            // TargetFolder comes back without its trailing backslash, so C:\Apps\ round-trips as
            // C:\Apps.
            Assert.Equal(new object[] { "/feed", "Demo.App", "1.1.0", @"C:\Apps", true, true, false, "Forms.Designer.exe", "Update", true },
                new object[] { parsed.Url, parsed.PackageId, parsed.Version, parsed.TargetFolder, parsed.ExcludeVersion,
                    parsed.CleanTargetFolder, parsed.ForceRewrite, parsed.ExecuteFileAfterInstall, parsed.ExecuteArgsAfterInstall, parsed.CreateShortcut });
        }

        private static string RunAlone(string folder, string arguments)
        {
            // The executable is launched through mono, with its path quoted in case the temp path
            // has spaces.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Updater.exe") + "\" " + arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = folder
            };
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot block
                // the child while the parent waits.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void UpdaterExeAloneInstallsInConsoleModeAndPrintsHelpOtherwise()
        {
            var alone = _feed.NewTarget();
            // The executable is copied into an otherwise empty folder, so it must install and
            // print help with no other files beside it.
            File.Copy(UpdaterExe, Path.Combine(alone, "Updater.exe"));
            var target = _feed.NewTarget();

            var output = RunAlone(alone, "-c \"" + _feed.Feed + "\" Demo.App 1.0.0 \"" + target + "\" False False False");

            Assert.Contains("Successfully installed 'Demo.App 1.0.0'", output);
            Assert.True(File.Exists(Path.Combine(target, "Demo.App.1.0.0", "readme.txt")));
            // Empty arguments and an unknown flag both print usage text starting with "Arguments"
            // instead of installing.
            Assert.StartsWith("Arguments", RunAlone(alone, ""));
            Assert.StartsWith("Arguments", RunAlone(alone, "-x"));
        }
    }
}
