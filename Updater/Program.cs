using System;
using System.Runtime.CompilerServices;

namespace Updater
{
    /// <summary>
    /// Start of Updater.exe: "-c" installs in console mode, "-g" in a window, anything else prints the help.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // NuGet.exe travels inside Updater.exe (the studio starts a lone copy from the temp folder)
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver.AssemblyResolveHandler;
            string mode = args.Length > 0 ? args[0] : null;
            if (mode == "-c")
            {
                new CMD.InstallCmd().RunInstall(args);
            }
            else if (mode == "-g")
            {
                RunInstallWindow(args);
            }
            else
            {
                Console.WriteLine(Engine.UpdaterSettings.GetHelp());
            }
        }

        // kept apart so that the console path never touches WPF types
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RunInstallWindow(string[] args)
        {
            new System.Windows.Application().Run(new GUI.InstallWindow(args));
        }
    }
}
