/*
 * Checks that the studio's user settings survive from one start to the next, and that plugin
 * folders are copied. The constructor points XDG_CONFIG_HOME at a new temporary folder, and
 * Dispose restores the variable and deletes the folder. Run stands for one start of the studio: it
 * hosts a StudioRun proxy in a fresh AppDomain and unloads that domain afterwards, so
 * StudioConfig's static state is built again from the settings file each time. Most tests pair a
 * writing run with a reading run, and some also read ConfigFile directly once the domains are
 * gone. The plugin tests call PluginsManager in the test's own domain, with folder trees under the
 * same temporary folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Core.Designers;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// Runs StudioConfig in its own AppDomain, as one start of the studio; a second domain is
    /// the next start, which reads the settings file again.
    /// </summary>
    public class StudioRun : MarshalByRefObject
    {
        /// <summary>
        /// Sets the culture only on the run's own thread. Writing under de-DE, where the decimal
        /// separator is a comma, and reading under fr-FR shows whether numbers are stored
        /// independently of the culture.
        /// </summary>
        public void SetCulture(string name)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
        }

        /// <summary>
        /// Each member only forwards to StudioConfig. Because the class derives from
        /// MarshalByRefObject, these calls cross from the test domain into the run's domain through
        /// a proxy, so arguments, results and thrown exceptions have to be serializable: strings,
        /// primitives, nullables, enums and boxed values.
        /// </summary>
        public string GetString(string section, string key) { return StudioConfig.GetString(section, key); }
        public string GetString(string key) { return StudioConfig.GetString(key); }
        public bool? GetBool(string section, string key) { return StudioConfig.GetBool(section, key); }
        public int? GetInt(string section, string key) { return StudioConfig.GetInt(section, key); }
        public double? GetDouble(string section, string key, double? defaultValue) { return StudioConfig.GetDouble(section, key, defaultValue); }
        public void Set(string section, string key, object value) { StudioConfig.Set(section, key, value); }
        public void Set(string key, string value) { StudioConfig.Set(key, value); }
        public void BeginUpdate() { StudioConfig.BeginUpdate(); }
        public void FinishUpdate() { StudioConfig.FinishUpdate(); }
        public string GetProtectedString(string key) { return StudioConfig.GetProtectedString(key); }
        public void SetProtected(string key, string value) { StudioConfig.SetProtected(key, value); }
        public string LoadServerSecurityToken(int index) { return StudioConfig.LoadServerSecurityToken(index); }
        public void SaveServerSecurityToken(int index, string token) { StudioConfig.SaveServerSecurityToken(index, token); }
        public string LoadServerRefreshToken(int index) { return StudioConfig.LoadServerRefreshToken(index); }
        public void SaveServerRefreshToken(int index, string token) { StudioConfig.SaveServerRefreshToken(index, token); }
        public bool UseRecycleBin { get { return StudioConfig.UseRecycleBin; } set { StudioConfig.UseRecycleBin = value; } }
        public bool VersionUpdateEnabled { get { return StudioConfig.VersionUpdateEnabled; } }
        public bool VersionUpdateAllowPrerelease { get { return StudioConfig.VersionUpdateAllowPrerelease; } }
        public bool? ShowErrorDetails { get { return StudioConfig.ShowErrorDetails; } }
        public FontSizeUnit DefaultFontSizeUnits { get { return StudioConfig.DefaultFontSizeUnits; } set { StudioConfig.DefaultFontSizeUnits = value; } }
        public bool IsUpgradeNeeded { get { return StudioConfig.IsUpgradeNeeded; } set { StudioConfig.IsUpgradeNeeded = value; } }
        public void Upgrade() { StudioConfig.Upgrade(); }
        public string PreviousClickOnceVersionAppPath { get { return StudioConfig.PreviousClickOnceVersionAppPath; } }
    }

    /// <summary>
    /// The studio's user settings (StudioConfig) and plugin folders (PluginsManager). The user's
    /// application data folder is pointed at a temporary folder through XDG_CONFIG_HOME, which
    /// Mono reads for it, so the tests neither see nor change real settings.
    /// </summary>
    public class CoreConfigTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder and
        /// starts with no settings file.
        /// </summary>
        private readonly string _appData;
        /// <summary>
        /// This may be null when the variable was never set; passing null back in Dispose then
        /// removes the variable again.
        /// </summary>
        private readonly string _oldConfigHome;

        public CoreConfigTests()
        {
            _appData = Path.Combine(Path.GetTempPath(), "calrerix-config-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_appData);
            _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Environment variables are shared by the whole process, so every AppDomain that Run
            // creates later resolves the user's application data folder to _appData.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
            // Deletes recursively, because the settings file and the plugins log sit in subfolders
            // created by the code under test.
            Directory.Delete(_appData, true);
        }

        private string ConfigFile
        {
            // The tests build this path themselves so they can inspect what was actually written,
            // outside any run.
            get { return Path.Combine(_appData, "Calrerix", "e-Forms Designer", "StudioConfig.xml"); }
        }

        /// <summary>One start of the studio: a fresh AppDomain, unloaded afterwards.</summary>
        private static void Run(Action<StudioRun> body)
        {
            // Reusing the current SetupInformation gives the new domain the same base directory,
            // so it can load the test assembly and the studio core from it.
            AppDomain domain = AppDomain.CreateDomain("studio-" + Guid.NewGuid().ToString("N"), null,
                AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Creates StudioRun inside the new domain and returns a proxy to it; StudioConfig
                // is loaded separately in that domain, so it starts with no cached values.
                var run = (StudioRun)domain.CreateInstanceAndUnwrap(typeof(StudioRun).Assembly.FullName, typeof(StudioRun).FullName);
                body(run);
            }
            finally
            {
                // Sits in finally so that a failed assertion in body still unloads the domain, and
                // no cached settings carry over into the next Run.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ValuesSetInOneRunAreReadInTheNextWhateverTheCulture()
        {
            string multiLine = "first" + "\r\n" + "second";
            Run(studio =>
            {
                studio.SetCulture("de-DE");
                // The values are passed boxed as object: a double, an int, a bool and an enum.
                // Each one is read back below with its own typed getter.
                studio.Set(KnownSections.FormsDesigner, "FormGridSize", 2.5);
                studio.Set(KnownSections.FormsDesigner, "ControlsCoordsDecimals", 3);
                studio.Set(KnownSections.FormsDesigner, "UseCoordinatesRounding", true);
                // The enum is stored by its name, as the string read back later ("DashDot") shows.
                studio.Set(KnownSections.FormsDesigner, "FormGridLineStyle", LineStyle.DashDot);
                studio.DefaultFontSizeUnits = FontSizeUnit.Pt;
                studio.Set("FormsServer", "https://forms.example/");
                // Plain XML text has CR LF turned into LF when it is read, so this checks that a
                // multi-line value comes back exactly as written.
                studio.Set("FormsServerHistory", multiLine);
            });

            Run(studio =>
            {
                studio.SetCulture("fr-FR");
                Assert.Equal(2.5, studio.GetDouble(KnownSections.FormsDesigner, "FormGridSize", null));
                Assert.Equal(3, studio.GetInt(KnownSections.FormsDesigner, "ControlsCoordsDecimals"));
                Assert.Equal(true, studio.GetBool(KnownSections.FormsDesigner, "UseCoordinatesRounding"));
                Assert.Equal("DashDot", studio.GetString(KnownSections.FormsDesigner, "FormGridLineStyle"));
                Assert.Equal(FontSizeUnit.Pt, studio.DefaultFontSizeUnits);
                // the one-argument forms are the Global section
                Assert.Equal("https://forms.example/", studio.GetString(KnownSections.Global, "FormsServer"));
                Assert.Equal(multiLine, studio.GetString("FormsServerHistory"));
                // sections keep equal keys apart
                Assert.Null(studio.GetString(KnownSections.Global, "FormGridSize"));
            });
            // Read after both domains have been unloaded. The text ">2.5<" rather than ">2,5<"
            // proves the value was written in a culture-independent form, even though the run used
            // de-DE.
            Assert.Contains(">2.5<", File.ReadAllText(ConfigFile));
        }

        [Fact]
        public void AbsentKeysGiveDefaultsAndNullRemovesAKey()
        {
            Run(studio =>
            {
                Assert.Null(studio.GetBool(KnownSections.Global, "Missing"));
                Assert.Null(studio.GetInt(KnownSections.Global, "Missing"));
                // With no stored value, GetDouble returns the given default; the int 7 is
                // converted to the double? parameter, which is why 7.0 is expected.
                Assert.Equal(7.0, studio.GetDouble(KnownSections.Global, "Missing", 7));
                // The defaults of a settings file that does not exist yet: recycle bin and update
                // checks are on, prerelease updates are off, error details are unset and font
                // sizes are in Px.
                Assert.True(studio.UseRecycleBin);
                Assert.True(studio.VersionUpdateEnabled);
                Assert.False(studio.VersionUpdateAllowPrerelease);
                Assert.Null(studio.ShowErrorDetails);
                Assert.Equal(FontSizeUnit.Px, studio.DefaultFontSizeUnits);

                studio.UseRecycleBin = false;
                studio.Set("FormServerLogin", "admin");
                // Setting null removes the key. The check on the file below shows that no empty
                // entry is left behind.
                studio.Set("FormServerLogin", null);
            });

            Run(studio =>
            {
                Assert.False(studio.UseRecycleBin);
                Assert.Null(studio.GetString("FormServerLogin"));
            });
            Assert.DoesNotContain("FormServerLogin", File.ReadAllText(ConfigFile));
        }

        [Fact]
        public void UnreadableValuesThrowFormatException()
        {
            Run(studio =>
            {
                // A value that no typed getter can parse. Each getter throws FormatException, and
                // the exception crosses back into the test domain.
                studio.Set(KnownSections.FormsDesigner, "FormGridSuperSquares", "many");
                Assert.Throws<FormatException>(() => studio.GetInt(KnownSections.FormsDesigner, "FormGridSuperSquares"));
                Assert.Throws<FormatException>(() => studio.GetBool(KnownSections.FormsDesigner, "FormGridSuperSquares"));
                Assert.Throws<FormatException>(() => studio.GetDouble(KnownSections.FormsDesigner, "FormGridSuperSquares", 0));
            });
        }

        [Fact]
        public void WritesBetweenBeginAndFinishUpdateAreSavedByTheOutermostFinish()
        {
            Run(studio =>
            {
                // Update calls nest. Values set between them stay in memory, and nothing is saved
                // until the outermost FinishUpdate.
                studio.BeginUpdate();
                studio.Set("FormsServer", "a");
                studio.BeginUpdate();
                studio.Set("FormsServerCentral", "b");
                studio.FinishUpdate();
                // The folder is new, so the file can only exist if the inner FinishUpdate had
                // saved it.
                Assert.False(File.Exists(ConfigFile));

                studio.FinishUpdate();
                Assert.True(File.Exists(ConfigFile));
            });

            Run(studio =>
            {
                Assert.Equal("a", studio.GetString("FormsServer"));
                Assert.Equal("b", studio.GetString("FormsServerCentral"));
            });
        }

        [Fact]
        public void ProtectedValuesAndServerTokensAreStoredEncrypted()
        {
            Run(studio =>
            {
                studio.SetProtected("FormServerPassword", "pa$$word");
                studio.SaveServerSecurityToken(0, "jwt-zero");
                studio.SaveServerSecurityToken(1, "jwt-one");
                studio.SaveServerRefreshToken(0, "refresh-zero");
            });
            // Read in the test domain once the writing domain has been unloaded; none of the plain
            // values may appear in the stored text.
            string file = File.ReadAllText(ConfigFile);
            Assert.DoesNotContain("pa$$word", file);
            Assert.DoesNotContain("jwt-zero", file);
            Assert.DoesNotContain("refresh-zero", file);

            Run(studio =>
            {
                Assert.Equal("pa$$word", studio.GetProtectedString("FormServerPassword"));
                Assert.Equal("jwt-zero", studio.LoadServerSecurityToken(0));
                Assert.Equal("jwt-one", studio.LoadServerSecurityToken(1));
                Assert.Equal("refresh-zero", studio.LoadServerRefreshToken(0));
                // Tokens are kept per server index, and no refresh token was saved for index 1, so
                // it reads as null.
                Assert.Null(studio.LoadServerRefreshToken(1));

                // Saving null clears the token for that index.
                studio.SaveServerSecurityToken(1, null);
                Assert.Null(studio.LoadServerSecurityToken(1));
            });
        }

        [Fact]
        public void UpgradeIsNeededOncePerVersionAndKeepsTheFolderOfThePreviousOne()
        {
            Run(studio =>
            {
                // first start ever
                Assert.True(studio.IsUpgradeNeeded);
                studio.Upgrade();
                studio.IsUpgradeNeeded = false;
                Assert.False(studio.IsUpgradeNeeded);
                // A first start has no earlier folder to report.
                Assert.Null(studio.PreviousClickOnceVersionAppPath);
            });

            Run(studio =>
            {
                Assert.False(studio.IsUpgradeNeeded);
                // as left by a version that ran from another folder
                studio.Set(KnownSections.Global, "ConfigVersion", "0.9.0");
                studio.Set(KnownSections.Global, "AppPath", "/opt/studio/0.9.0/");
            });

            Run(studio =>
            {
                // The stored version differs from the running one, so an upgrade is needed again,
                // and the earlier AppPath is given back as PreviousClickOnceVersionAppPath.
                Assert.True(studio.IsUpgradeNeeded);
                studio.Upgrade();
                studio.IsUpgradeNeeded = false;
                Assert.Equal("/opt/studio/0.9.0/", studio.PreviousClickOnceVersionAppPath);
            });
        }

        [Fact]
        public void PluginsAreCopiedWithSubfoldersExceptIgnoredFiles()
        {
            string source = Path.Combine(_appData, "app", PluginsManager.PluginsFolderName);
            string target = Path.Combine(_appData, "user", PluginsManager.PluginsFolderName);
            // The source holds a top-level file, a file in a subfolder and a file that will be
            // ignored. The target already has an older copy of one and a user's copy of the
            // ignored one.
            Directory.CreateDirectory(Path.Combine(source, "de"));
            File.WriteAllText(Path.Combine(source, "Controls.dll"), "new");
            File.WriteAllText(Path.Combine(source, "de", "Controls.resources.dll"), "de");
            File.WriteAllText(Path.Combine(source, "Custom.ToolboxDefinition.xml"), "shipped");
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(target, "Controls.dll"), "old");
            File.WriteAllText(Path.Combine(target, "Custom.ToolboxDefinition.xml"), "user's");

            var manager = new PluginsManager(source, target);
            manager.IgnoreFile("Custom.ToolboxDefinition.xml");
            // Expected outcome: Controls.dll is overwritten with "new", the "de" subfolder is
            // created in the target, and the ignored file keeps the user's content.
            manager.CopyAll();

            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "Controls.dll")));
            Assert.Equal("de", File.ReadAllText(Path.Combine(target, "de", "Controls.resources.dll")));
            Assert.Equal("user's", File.ReadAllText(Path.Combine(target, "Custom.ToolboxDefinition.xml")));
            // the copy is written to the plugins log in the user's studio folder
            string log = File.ReadAllText(Path.Combine(_appData, "Calrerix", "e-Forms Designer", "Plugins.log"));
            Assert.Contains("Ignored: \"Custom.ToolboxDefinition.xml\"", log);
        }

        [Fact]
        public void MissingPluginsFolderCopiesNothing()
        {
            string target = Path.Combine(_appData, "user", PluginsManager.PluginsFolderName);

            // When the source folder does not exist, CopyAll does not even create the target
            // folder.
            new PluginsManager(Path.Combine(_appData, "nowhere"), target).CopyAll();

            Assert.False(Directory.Exists(target));
        }
    }
}
