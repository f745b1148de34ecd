/*
 * Looks after the plugin folders: the "Plugins" folder beside the program (PluginsPathLocal) and
 * the user's own one (PluginsPathV92), which outlives the program folder when an install or
 * update replaces it. A manager copies every file of a source folder, subfolders included, into
 * a target folder (by default from the program's plugins to the user's), overwriting older
 * copies and skipping the files it was told to ignore. Log appends a line to the plugins log file
 * in the user's studio folder; what the upgrade and toolbox merge do is written there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Calrerix.Studio.Core.Configuration;

namespace Calrerix.Studio.Core
{
    /// <summary>
    /// Copies plugin folders and writes the plugins log.
    /// </summary>
    public class PluginsManager
    {
        #region Constants and fields

        /// <summary>
        /// Name of a plugins folder.
        /// </summary>
        public const string PluginsFolderName = "Plugins";

        private const string LogFileName = "Plugins.log";
        private static readonly object _logSync = new object();

        private readonly string _sourceFolder;
        private readonly string _targetFolder;
        private readonly HashSet<string> _ignoredFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a manager that copies the program's plugins into the user's plugins folder.
        /// </summary>
        public PluginsManager()
            : this(PluginsPathLocal, PluginsPathV92)
        {
        }

        /// <summary>
        /// Creates a manager that copies a plugins folder into the user's plugins folder.
        /// </summary>
        /// <param name="sourceFolder">The folder to copy from.</param>
        public PluginsManager(string sourceFolder)
            : this(sourceFolder, PluginsPathV92)
        {
        }

        /// <summary>
        /// Creates a manager that copies one plugins folder into another.
        /// </summary>
        /// <param name="sourceFolder">The folder to copy from.</param>
        /// <param name="targetFolder">The folder to copy to; it is created when missing.</param>
        public PluginsManager(string sourceFolder, string targetFolder)
        {
            _sourceFolder = sourceFolder;
            _targetFolder = targetFolder;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the user's plugins folder, kept in the user's studio folder across installs.
        /// </summary>
        public static string PluginsPathV92
        {
            get { return Path.Combine(StudioConfig.UserDataFolder, PluginsFolderName); }
        }

        /// <summary>
        /// Gets the plugins folder beside the program.
        /// </summary>
        public static string PluginsPathLocal
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PluginsFolderName); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Leaves a file out of the copy.
        /// </summary>
        /// <param name="fileName">The file's path relative to the source folder, e.g.
        /// "Custom.ToolboxDefinition.xml".</param>
        public void IgnoreFile(string fileName)
        {
            _ignoredFiles.Add(fileName);
        }

        /// <summary>
        /// Copies all files of the source folder into the target folder. A missing source folder
        /// has nothing to copy.
        /// </summary>
        public void CopyAll()
        {
            if (!Directory.Exists(_sourceFolder))
            {
                Log("No plugins to copy: \"{0}\" does not exist.", _sourceFolder);
                return;
            }

            Log("Copying plugins from \"{0}\" to \"{1}\"...", _sourceFolder, _targetFolder);
            CopyFolder(_sourceFolder, _targetFolder, string.Empty);
        }

        private void CopyFolder(string sourceFolder, string targetFolder, string relativeFolder)
        {
            Directory.CreateDirectory(targetFolder);

            foreach (string sourceFile in Directory.GetFiles(sourceFolder))
            {
                string name = Path.GetFileName(sourceFile);
                string relativeName = Path.Combine(relativeFolder, name);
                if (_ignoredFiles.Contains(relativeName))
                {
                    Log("Ignored: \"{0}\"", relativeName);
                    continue;
                }

                File.Copy(sourceFile, Path.Combine(targetFolder, name), true);
                Log("Copied: \"{0}\"", relativeName);
            }

            foreach (string sourceSubfolder in Directory.GetDirectories(sourceFolder))
            {
                string name = Path.GetFileName(sourceSubfolder);
                CopyFolder(sourceSubfolder, Path.Combine(targetFolder, name), Path.Combine(relativeFolder, name));
            }
        }

        /// <summary>
        /// Appends a time-stamped line to the plugins log. A log that cannot be written is
        /// skipped, so logging never stops the work it records.
        /// </summary>
        /// <param name="format">A composite format string of the line.</param>
        /// <param name="args">The objects to format.</param>
        public static void Log(string format, params object[] args)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " "
                + string.Format(format, args) + Environment.NewLine;
            try
            {
                lock (_logSync)
                {
                    Directory.CreateDirectory(StudioConfig.UserDataFolder);
                    File.AppendAllText(Path.Combine(StudioConfig.UserDataFolder, LogFileName), line);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        #endregion
    }
}
