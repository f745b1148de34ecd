/*
 * The studio's user settings. Values are strings stored by section and key (the sections are the
 * KnownSections constants) in one XML file in the user's application data folder, shared by all
 * versions of the studio. Typed reads parse the stored text with the invariant culture and give
 * null when the key is absent; writes store the value's invariant text, and a null value removes
 * the key. Every write is saved at once, except between BeginUpdate and FinishUpdate, where the
 * writes are saved together at the end. Protected values (passwords, server tokens) are stored
 * encrypted for the current user.
 *
 * File layout:
 *   <StudioConfig>
 *     <Section Name="Calrerix.Studio.Properties.Settings">
 *       <Setting Name="FormsServer">https://server/</Setting>
 *     </Section>
 *   </StudioConfig>
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Calrerix.Studio.Core.Designers;

namespace Calrerix.Studio.Core.Configuration
{
    public static class StudioConfig
    {
        #region Constants and fields

        private const string ConfigFileName = "StudioConfig.xml";
        private const string RootElement = "StudioConfig";
        private const string SectionElement = "Section";
        private const string SettingElement = "Setting";
        private const string NameAttribute = "Name";

        // Keys of the values this class keeps for itself (Global section)
        private const string KeyConfigVersion = "ConfigVersion";
        private const string KeyAppPath = "AppPath";
        private const string KeyPreviousAppPath = "PreviousAppPath";
        private const string KeyServerSecurityToken = "ServerSecurityToken";
        private const string KeyServerRefreshToken = "ServerRefreshToken";

        private static readonly object _sync = new object();
        private static XmlDocument _doc;
        private static int _updateLevel;
        private static bool _modified;

        #endregion

        #region Storage

        /// <summary>
        /// Gets the folder of the studio's per-user files (settings, plugins, logs).
        /// </summary>
        internal static string UserDataFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Calrerix", "e-Forms Designer");
            }
        }

        private static string ConfigFilePath
        {
            get { return Path.Combine(UserDataFolder, ConfigFileName); }
        }

        /// <summary>
        /// The settings document, read from the file on first use.
        /// </summary>
        private static XmlDocument Document
        {
            get
            {
                if (_doc == null)
                {
                    var doc = new XmlDocument();
                    string path = ConfigFilePath;
                    if (File.Exists(path))
                        doc.Load(path);
                    else
                        doc.AppendChild(doc.CreateElement(RootElement));
                    _doc = doc;
                }
                return _doc;
            }
        }

        private static XmlElement FindSection(string section)
        {
            return Document.DocumentElement.ChildNodes.OfType<XmlElement>()
                .FirstOrDefault(xs => xs.GetAttribute(NameAttribute) == section);
        }

        private static XmlElement FindSetting(string section, string key)
        {
            XmlElement xSection = FindSection(section);
            return xSection == null ? null : xSection.ChildNodes.OfType<XmlElement>()
                .FirstOrDefault(xs => xs.GetAttribute(NameAttribute) == key);
        }

        private static void Save()
        {
            Directory.CreateDirectory(UserDataFolder);
            // Entitized line breaks keep multi-line values exactly as they were set.
            var settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize };
            using (var writer = XmlWriter.Create(ConfigFilePath, settings))
            {
                Document.Save(writer);
            }
            _modified = false;
        }

        private static void StoreValue(string section, string key, string text)
        {
            lock (_sync)
            {
                XmlElement xSetting = FindSetting(section, key);
                if (text == null)
                {
                    if (xSetting == null)
                        return;
                    xSetting.ParentNode.RemoveChild(xSetting);
                }
                else
                {
                    if (xSetting == null)
                    {
                        XmlDocument doc = Document;
                        XmlElement xSection = FindSection(section);
                        if (xSection == null)
                        {
                            xSection = doc.CreateElement(SectionElement);
                            xSection.SetAttribute(NameAttribute, section);
                            doc.DocumentElement.AppendChild(xSection);
                        }

                        xSetting = doc.CreateElement(SettingElement);
                        xSetting.SetAttribute(NameAttribute, key);
                        xSection.AppendChild(xSetting);
                    }
                    else if (xSetting.InnerText == text)
                        return;

                    xSetting.InnerText = text;
                }

                _modified = true;
                if (_updateLevel == 0)
                    Save();
            }
        }

        #endregion

        #region Reading and writing values

        /// <summary>
        /// Gets a value of the Global section.
        /// </summary>
        /// <returns>The stored text, or null when the key is absent.</returns>
        public static string GetString(string key)
        {
            return GetString(KnownSections.Global, key);
        }

        /// <summary>
        /// Gets a value.
        /// </summary>
        /// <returns>The stored text, or null when the key is absent.</returns>
        public static string GetString(string section, string key)
        {
            lock (_sync)
            {
                XmlElement xSetting = FindSetting(section, key);
                return xSetting == null ? null : xSetting.InnerText;
            }
        }

        /// <summary>
        /// Gets a boolean value ("True"/"False").
        /// </summary>
        /// <returns>The value, or null when the key is absent or empty.</returns>
        /// <exception cref="FormatException">The stored text is not a boolean.</exception>
        public static bool? GetBool(string section, string key)
        {
            string text = GetString(section, key);
            if (string.IsNullOrEmpty(text))
                return null;
            return bool.Parse(text);
        }

        /// <summary>
        /// Gets an integer value.
        /// </summary>
        /// <returns>The value, or null when the key is absent or empty.</returns>
        /// <exception cref="FormatException">The stored text is not an integer.</exception>
        public static int? GetInt(string section, string key)
        {
            string text = GetString(section, key);
            if (string.IsNullOrEmpty(text))
                return null;
            return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets a floating point value written with the invariant culture ("2.5").
        /// </summary>
        /// <returns>The value, or defaultValue when the key is absent or empty.</returns>
        /// <exception cref="FormatException">The stored text is not a number.</exception>
        public static double? GetDouble(string section, string key, double? defaultValue)
        {
            string text = GetString(section, key);
            if (string.IsNullOrEmpty(text))
                return defaultValue;
            return double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets a value of the Global section; null removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            Set(KnownSections.Global, key, value);
        }

        /// <summary>
        /// Sets a value as its invariant text (numbers "2.5", booleans "True", enums by name,
        /// colors "#AARRGGBB"); null removes the key.
        /// </summary>
        public static void Set(string section, string key, object value)
        {
            StoreValue(section, key, value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets a protected value of the Global section.
        /// </summary>
        /// <returns>The decrypted value, or null when the key is absent.</returns>
        public static string GetProtectedString(string key)
        {
            string text = GetString(KnownSections.Global, key);
            if (text == null)
                return null;

            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Sets a value of the Global section, stored encrypted for the current user; null
        /// removes the key.
        /// </summary>
        public static void SetProtected(string key, string value)
        {
            string text = null;
            if (value != null)
            {
                byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
                text = Convert.ToBase64String(data);
            }
            StoreValue(KnownSections.Global, key, text);
        }

        /// <summary>
        /// Starts a group of writes that are saved together by the matching FinishUpdate. Groups
        /// may nest; the outermost FinishUpdate saves.
        /// </summary>
        public static void BeginUpdate()
        {
            lock (_sync)
            {
                _updateLevel++;
            }
        }

        /// <summary>
        /// Ends a group of writes started by BeginUpdate and saves them when it is the outermost.
        /// </summary>
        public static void FinishUpdate()
        {
            lock (_sync)
            {
                if (_updateLevel > 0)
                    _updateLevel--;
                if (_updateLevel == 0 && _modified)
                    Save();
            }
        }

        #endregion

        #region Server tokens

        /// <summary>
        /// Gets a stored form server security token (a JWT); index tells the token apart.
        /// </summary>
        /// <returns>The token, or null when none is stored.</returns>
        public static string LoadServerSecurityToken(int index)
        {
            return GetProtectedString(KeyServerSecurityToken + index.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores a form server security token; null removes it.
        /// </summary>
        public static void SaveServerSecurityToken(int index, string token)
        {
            SetProtected(KeyServerSecurityToken + index.ToString(CultureInfo.InvariantCulture), token);
        }

        /// <summary>
        /// Gets a stored refresh token; index tells the token apart.
        /// </summary>
        /// <returns>The token, or null when none is stored.</returns>
        public static string LoadServerRefreshToken(int index)
        {
            return GetProtectedString(KeyServerRefreshToken + index.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores a refresh token; null removes it.
        /// </summary>
        public static void SaveServerRefreshToken(int index, string token)
        {
            SetProtected(KeyServerRefreshToken + index.ToString(CultureInfo.InvariantCulture), token);
        }

        #endregion

        #region Studio options

        /// <summary>
        /// Gets or sets whether deleted project files go to the recycle bin (default true).
        /// </summary>
        public static bool UseRecycleBin
        {
            get { return GetBool(KnownSections.Global, "UseRecycleBin") ?? true; }
            set { Set(KnownSections.Global, "UseRecycleBin", value); }
        }

        /// <summary>
        /// Gets or sets whether the error window shows the stack trace; null when never set.
        /// </summary>
        public static bool? ShowErrorDetails
        {
            get { return GetBool(KnownSections.Global, "ShowErrorDetails"); }
            set { Set(KnownSections.Global, "ShowErrorDetails", value); }
        }

        /// <summary>
        /// Gets or sets whether the error window wraps long lines; null when never set.
        /// </summary>
        public static bool? WordWrapExceptions
        {
            get { return GetBool(KnownSections.Global, "WordWrapExceptions"); }
            set { Set(KnownSections.Global, "WordWrapExceptions", value); }
        }

        /// <summary>
        /// Gets or sets the font size units the forms designer starts with (default pixels).
        /// </summary>
        public static FontSizeUnit DefaultFontSizeUnits
        {
            get
            {
                FontSizeUnit units;
                return Enum.TryParse(GetString(KnownSections.FormsDesigner, "DefaultFontSizeUnits"), out units)
                    ? units : FontSizeUnit.Px;
            }
            set { Set(KnownSections.FormsDesigner, "DefaultFontSizeUnits", value); }
        }

        /// <summary>
        /// Gets or sets whether the forms designer shows the grid when a form is opened (default
        /// false).
        /// </summary>
        public static bool DesignerUseGridOnFormOpen
        {
            get { return GetBool(KnownSections.FormsDesigner, "DesignerUseGridOnFormOpen") ?? false; }
            set { Set(KnownSections.FormsDesigner, "DesignerUseGridOnFormOpen", value); }
        }

        #endregion

        #region Versions, upgrade and update

        /// <summary>
        /// Gets the version of the running studio without its prerelease tag, e.g. "1.2.0", from
        /// the informational version of the program (of this library when there is no program
        /// assembly).
        /// </summary>
        public static string CurrentVersion
        {
            get { return SplitVersion()[0]; }
        }

        /// <summary>
        /// Gets the prerelease tag of the running studio's version ("beta2" of "1.2.0-beta2"), null
        /// for a release.
        /// </summary>
        public static string CurrentVersionPrerelease
        {
            get { return SplitVersion()[1]; }
        }

        private static string[] SplitVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(StudioConfig).Assembly;
            var attr = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(
                assembly, typeof(AssemblyInformationalVersionAttribute));
            string version = attr != null ? attr.InformationalVersion : assembly.GetName().Version.ToString(3);

            // Build metadata ("+commit") is no part of the version order.
            int plus = version.IndexOf('+');
            if (plus >= 0)
                version = version.Substring(0, plus);

            int dash = version.IndexOf('-');
            return dash < 0
                ? new[] { version, null }
                : new[] { version.Substring(0, dash), version.Substring(dash + 1) };
        }

        private static string CurrentFullVersion
        {
            get
            {
                string[] parts = SplitVersion();
                return parts[1] == null ? parts[0] : parts[0] + "-" + parts[1];
            }
        }

        /// <summary>
        /// Gets whether the studio runs as a ClickOnce deployed application.
        /// </summary>
        public static bool IsClickOnceInstall
        {
            get { return AppDomain.CurrentDomain.ActivationContext != null; }
        }

        /// <summary>
        /// Gets or sets whether this version of the studio still has to upgrade the settings and
        /// add-ins of an earlier one: true until false is set while this version runs, and again
        /// when another version starts. Setting true asks for the upgrade once more.
        /// </summary>
        public static bool IsUpgradeNeeded
        {
            get { return GetString(KnownSections.Global, KeyConfigVersion) != CurrentFullVersion; }
            set { Set(KnownSections.Global, KeyConfigVersion, value ? null : CurrentFullVersion); }
        }

        /// <summary>
        /// Upgrades the settings of an earlier version. All versions share one settings file, so
        /// the values are there already; the upgrade records the folder this version runs from,
        /// and keeps the folder of the version that ran before as PreviousClickOnceVersionAppPath.
        /// </summary>
        public static void Upgrade()
        {
            BeginUpdate();
            try
            {
                string appPath = AppDomain.CurrentDomain.BaseDirectory;
                string lastAppPath = GetString(KnownSections.Global, KeyAppPath);
                if (lastAppPath != null && string.Compare(lastAppPath, appPath, StringComparison.OrdinalIgnoreCase) != 0)
                    Set(KnownSections.Global, KeyPreviousAppPath, lastAppPath);
                Set(KnownSections.Global, KeyAppPath, appPath);
            }
            finally
            {
                FinishUpdate();
            }
        }

        /// <summary>
        /// Gets the folder the previous version of the studio ran from (a ClickOnce install gives
        /// each version its own folder), null when no other version ran before.
        /// </summary>
        public static string PreviousClickOnceVersionAppPath
        {
            get { return GetString(KnownSections.Global, KeyPreviousAppPath); }
        }

        /// <summary>
        /// Gets or sets whether the studio looks for a newer version when it starts (default
        /// true).
        /// </summary>
        public static bool VersionUpdateEnabled
        {
            get { return GetBool(KnownSections.Global, "VersionUpdateEnabled") ?? true; }
            set { Set(KnownSections.Global, "VersionUpdateEnabled", value); }
        }

        /// <summary>
        /// Gets or sets whether the version check also offers prerelease versions (default false).
        /// </summary>
        public static bool VersionUpdateAllowPrerelease
        {
            get { return GetBool(KnownSections.Global, "VersionUpdateAllowPrerelease") ?? false; }
            set { Set(KnownSections.Global, "VersionUpdateAllowPrerelease", value); }
        }

        #endregion
    }
}
