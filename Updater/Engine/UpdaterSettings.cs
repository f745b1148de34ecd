/*
 * Holds the options of one install and moves them between processes. The string-array constructor
 * reads positional command-line arguments, and ToArguments writes the same options back in that
 * order behind a mode flag, so the result can serve as the arguments of another updater process.
 * Position 10 carries the writer's process id, which the reader stores as ParentProcessId.
 */
using System;
using System.Diagnostics;

namespace Updater.Engine
{
    public class UpdaterSettings
    {
        public string Url { get; set; }
        public string PackageId { get; set; }
        public string Version { get; set; }
        public string TargetFolder { get; set; }
        public bool ExcludeVersion { get; set; }
        public bool CleanTargetFolder { get; set; }
        public bool ForceRewrite { get; set; }
        public UpdaterMode Mode { get; set; }
        /// <summary>
        /// True: include PreRelease
        /// </summary>
        public bool AllowPreRelease { get; set; }
        /// <summary>
        /// Execute file after install(Name fo file only no path!!), empty: nothing
        /// </summary>
        public string ExecuteFileAfterInstall { get; set; }
        /// <summary>
        /// Arguments for execution of <see cref="ExecuteFileAfterInstall"/>
        /// </summary>

        public string ExecuteArgsAfterInstall { get; set; }
    
        /// <summary>
        /// Id of the parent process, that should be closed. -1 if there is no parent 
        /// </summary>
        internal int ParentProcessId { get; private set; }

        /// <summary>
        /// Whether to create a desktop shortcut here
        /// </summary>
        public bool CreateShortcut { get; set; }
        /// <summary>
        /// Defaults are empty strings, false flags, Mode None and ParentProcessId -1;
        /// ExecuteArgsAfterInstall is not set here and stays null.
        /// </summary>
        public UpdaterSettings()
        {
            Url = "";
            PackageId = "";
            Version = "";
            TargetFolder = "";
            ExcludeVersion = false;
            CleanTargetFolder = false;
            ForceRewrite = false;
            Mode = UpdaterMode.None;
            AllowPreRelease = false;
            ExecuteFileAfterInstall = string.Empty;
            ExecuteFileAfterInstall = string.Empty;
            ParentProcessId = -1;
        }

        /// <summary>
        /// args[0] holds the mode flag and is not read here, so Mode stays None. Elements 1 to 7
        /// are required, and fewer throws IndexOutOfRangeException. Each optional element needs all
        /// earlier ones; for example, 11 elements set ParentProcessId but leave CreateShortcut
        /// false.
        /// </summary>
        public UpdaterSettings(string[] args) : this()
        {
            Url = args[1];
            PackageId = args[2];
            Version = args[3];
            TargetFolder = args[4];
            // bool.Parse ignores case and accepts the True and False that ToArguments writes; any
            // other text throws FormatException.
            ExcludeVersion = bool.Parse(args[5]);
            CleanTargetFolder = bool.Parse(args[6]);
            ForceRewrite = bool.Parse(args[7]);
            if (args.Length >= 9)
            {
                ExecuteFileAfterInstall = args[8];
            }

            if (args.Length >= 10)
            {
                ExecuteArgsAfterInstall = args[9];
            }

            if (args.Length >= 11)
            {
                ParentProcessId = int.Parse(args[10]);
            }

            if (args.Length >= 12)
            {
                CreateShortcut = bool.Parse(args[11]);
            }
        }

        public string ToArguments()
        {
            string command = "";
            // Mode None adds no flag, so the string then starts with the space before the Url.
            switch (Mode)
            {
                case UpdaterMode.GUI:
                    command = "-g";
                    break;
                case UpdaterMode.Console:
                    command = "-c";
                    break;
            }

            // Every value is wrapped in double quotes so that values containing spaces stay single
            // arguments, and bools are written as True or False. TargetFolder loses trailing
            // backslashes because, under Windows argument splitting, a backslash right before the
            // closing quote would escape it; for example, C:\Apps\ is written as "C:\Apps". The
            // current process id fills position 10 and becomes the reader's ParentProcessId.
            command += " \"" + Url + "\" " +
                       "\"" + PackageId + "\" " +
                       "\"" + Version + "\" " +
                       "\"" + TargetFolder.TrimEnd('\\') + "\" " +
                       string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\" ", ExcludeVersion, CleanTargetFolder, ForceRewrite, ExecuteFileAfterInstall) +
                       string.Format("\"{0}\" \"{1}\" \"{2}\"", ExecuteArgsAfterInstall, Process.GetCurrentProcess().Id, CreateShortcut);

            return command;
        }

        /// <summary>
        /// Returns fixed usage text only; nothing here checks the arguments.
        /// </summary>
        public static string GetHelp()
        {
            return "Arguments" +
                   "\n\n" +
                   "Mode: '-c' command line mode or '-g' graphics mode (GUI)\n" +
                   "Url: Source url\n" +
                   "PackageId: Name/ID of package\n" +
                   "TargetFolder: Tagret folder\n" +
                   "ExcludeVersion: Remove version from folder name\n" +
                   "CleanTargetFolder: Delete contant of target folder\n" +
                   "ForceRewrite: Overwrite content of target folder\n\n" +
                   "ExecuteFileAfterInstall: Name of a file to execute after install\n" +
                   "ExecuteArgsAfterInstall: Arguments for the executed file after install\n" +
                   "CreateShortcut: Whether to create a desktop shortcut\n" +

                   "\nSample:" +
                   "\nUpdater.exe <Mode> <Url> <PackageId> <Version> <TargetFolder> <ExcludeVersion> <CleanTargetFolder> <ForceRewrite> <ExecuteFileAfterInstall> <ExecuteArgsAfterInstall> <CreateShortcut>"
                ;
        }
    }
}
