/*
 * Runs one package install from command-line arguments: it parses them into UpdaterSettings, gets
 * an IUpdater from UpdaterFactory, calls Install, and prints the outcome followed by the updater's
 * log. Any exception, including one from too few or malformed arguments, is printed with its stack
 * trace instead of propagating.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Updater.Engine;

namespace Updater.CMD
{
    public class InstallCmd
    {
        public InstallCmd()
        {
         
        }

        public void RunInstall(string[] args)
        {
            try
            {
                UpdaterSettings uSetting = new UpdaterSettings(args);
                Console.WriteLine("Instalation: '" + uSetting.PackageId + "', version: '" + uSetting.Version + "' ");
                Console.WriteLine("Please wait...");
                IUpdater me = UpdaterFactory.Create(uSetting);
                bool installed = me.Install(uSetting);
                Console.WriteLine(installed ? "Instalation finished" : "Instalation failed");
                Console.WriteLine("Nuget log:");
                Console.WriteLine(string.Join("\n",me.Logger.Logs.Select(c=>c.ToString())));
            }
            catch (Exception e1)
            {
                Console.WriteLine("Exception: " + e1.Message);
                Console.WriteLine("StackTrace:" + e1.StackTrace);
            }
        }
    }
}
