/*
 * Static helpers for file-system and assembly checks. They test whether a path lies under the
 * per-user ClickOnce store, find a child folder by name ignoring case, read an assembly's version,
 * and report the app domain's base directory; the methods share no state.
 */
using System;
using System.IO;
using System.Reflection;

namespace Calrerix.Studio
{
    public static class PathHelper
    {
        public static bool IsClickOnce(string path)
        {
            string localProgramsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Both sides are lowercased so the prefix test ignores case, and a null path returns
            // false.
            string clickOncePath = Path.Combine(localProgramsPath, "Apps", "2.0").ToLower();
            return path != null && path.ToLower().StartsWith(clickOncePath);
        }
        public static bool ContainsFolder(string path, string subFolder)
        {
            // Only direct children are checked, and a missing path throws.
            string[] folders = Directory.GetDirectories(path);

            foreach (string folder in folders)
            {
                if (0 == string.Compare(Path.GetFileName(folder), subFolder, true))
                    return true;
            }

            return false;
        }


        public static Version GetAssemblyVersion(string filePath)
        {
            try
            {
                // Any failure, such as a missing or unmanaged file, is swallowed and null is
                // returned.
                AssemblyName name = AssemblyName.GetAssemblyName(filePath);
                return name.Version;
            }
            catch (Exception)
            { }

            return null;
        }

        /// <summary>
        /// Gets the path of the Calrerix Studio executable.
        /// </summary>
        /// <value>
        /// The application path.
        /// </value>
        public static string ApplicationPath
        {
            get
            {
                return System.AppDomain.CurrentDomain.BaseDirectory;
            }
        }

    }
}
