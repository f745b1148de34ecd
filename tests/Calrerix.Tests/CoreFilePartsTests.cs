/*
 * Checks FileParts, which splits a path into Directory, BaseName, LinkPart and Extension, and
 * builds Name, FileName and FullPath again from those parts, including after they have been
 * changed.
 */
using System.IO;
using Calrerix.Studio.Core;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// FileParts: file names of project items, linked items (Base.Link.ext) and satellite
    /// libraries split into parts and built again.
    /// </summary>
    public class CoreFilePartsTests
    {
        /// <summary>
        /// Example: "My.Form.en.efrm" gives the extension "efrm" after the last dot, the link "en"
        /// before it, and the base "My.Form" from the rest. "README" has no dot, so both link and
        /// extension are null.
        /// </summary>
        [Theory]
        [InlineData("Main.de-DE.xaml", "Main", "de-DE", "xaml", "Main.de-DE")]
        [InlineData("My.Form.en.efrm", "My.Form", "en", "efrm", "My.Form.en")]
        [InlineData("Main.xaml", "Main", null, "xaml", "Main")]
        [InlineData("README", "README", null, null, "README")]
        public void NameIsSplitIntoBaseLinkAndExtension(string name, string baseName, string linkPart, string extension, string nameWithLink)
        {
            var parts = new FileParts(Path.Combine("Forms", name));

            Assert.Equal("Forms", parts.Directory);
            Assert.Equal(baseName, parts.BaseName);
            Assert.Equal(linkPart, parts.LinkPart);
            Assert.Equal(extension, parts.Extension);
            Assert.Equal(nameWithLink, parts.GetIndexedNameWithLink());
            Assert.Equal(name, parts.Name);
            Assert.Equal(Path.Combine("Forms", name), parts.FullPath);
        }

        [Fact]
        public void ChangedPartsGiveTheNewNameAndPath()
        {
            var parts = new FileParts(Path.Combine("Forms", "Main.de-DE.xaml"));

            // After the parts change, the link "de-DE" stays between the new base and the new
            // extension, and FullPath follows the new directory.
            parts.BaseName += "_DefaultStyles";
            parts.Extension = "efsx";
            parts.Directory = "Styles";

            Assert.Equal("Main_DefaultStyles.de-DE.efsx", parts.FileName);
            Assert.Equal(Path.Combine("Styles", "Main_DefaultStyles.de-DE.efsx"), parts.FullPath);
        }

        [Fact]
        public void NameWithoutDirectoryHasAnEmptyDirectory()
        {
            var parts = new FileParts("Controls.resources.dll");

            // With no directory in the path, Directory is an empty string rather than null, so
            // FullPath is just the name.
            Assert.Equal(string.Empty, parts.Directory);
            Assert.Equal("Controls.resources.dll", parts.FullPath);
        }
    }
}
