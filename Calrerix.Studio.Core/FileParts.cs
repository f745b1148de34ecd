/*
 * Splits a file name or path into the parts the studio works with: directory, base name, link
 * part and extension, as in "Forms\Main.de-DE.xaml" -> "Forms", "Main", "de-DE", "xaml". The link
 * part is the one extra extension a linked file (e.g. a localization) carries between the base
 * name and the extension; without it the name is just "Main.xaml". The parts can be changed and
 * the names and path are built from them again.
 */
using System.IO;

namespace Calrerix.Studio.Core
{
    /// <summary>
    /// The parts of a file name: Directory\BaseName[.LinkPart][.Extension].
    /// </summary>
    public class FileParts
    {
        /// <summary>
        /// Splits a file name or path into its parts.
        /// </summary>
        /// <param name="fileNameOrPath">A file name, or a path ending in a file name.</param>
        public FileParts(string fileNameOrPath)
        {
            Directory = Path.GetDirectoryName(fileNameOrPath);

            string name = Path.GetFileName(fileNameOrPath);
            int dot = name.LastIndexOf('.');
            if (dot >= 0)
            {
                Extension = name.Substring(dot + 1);
                name = name.Substring(0, dot);
            }

            // What is left after the extension may end in the link part: the last dot divides it
            // from the base name, so "A.B.en.xaml" has the base name "A.B".
            dot = name.LastIndexOf('.');
            if (dot >= 0)
            {
                LinkPart = name.Substring(dot + 1);
                name = name.Substring(0, dot);
            }

            BaseName = name;
        }

        /// <summary>
        /// Gets or sets the directory, empty or null when the name has none.
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// Gets or sets the base name, the file name without link part and extension.
        /// </summary>
        public string BaseName { get; set; }

        /// <summary>
        /// Gets or sets the link part (e.g. a culture name), null when the name has none.
        /// </summary>
        public string LinkPart { get; set; }

        /// <summary>
        /// Gets or sets the extension without its dot, null when the name has none.
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Gets the file name built from the parts, e.g. "Main.de-DE.xaml".
        /// </summary>
        public string FileName
        {
            get
            {
                string name = GetIndexedNameWithLink();
                return string.IsNullOrEmpty(Extension) ? name : name + "." + Extension;
            }
        }

        /// <summary>
        /// Gets the file name built from the parts, as a project item names a file.
        /// </summary>
        public string Name
        {
            get { return FileName; }
        }

        /// <summary>
        /// Gets the path built from the directory and the file name.
        /// </summary>
        public string FullPath
        {
            get { return Path.Combine(Directory ?? string.Empty, FileName); }
        }

        /// <summary>
        /// Gets the name without the extension, the link part kept: "Main.de-DE" for
        /// "Main.de-DE.xaml", "Main" for "Main.xaml". A linked item adds its own link part and
        /// extension to it.
        /// </summary>
        public string GetIndexedNameWithLink()
        {
            return string.IsNullOrEmpty(LinkPart) ? BaseName : BaseName + "." + LinkPart;
        }
    }
}
