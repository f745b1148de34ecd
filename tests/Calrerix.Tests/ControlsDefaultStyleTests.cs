/*
 * Checks DefaultStyle.IsNonResetProperty with names that must answer true (placement, size,
 * content and value properties) and names that must answer false.
 */
using Calrerix.Forms.Silverlight.Controls;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// Default styles of form controls ("EFSX::" resources of a form).
    /// </summary>
    public class ControlsDefaultStyleTests
    {
        [Fact]
        public void PlacementSizeAndContentAreNotPartOfADefaultStyle()
        {
            foreach (var name in new[] { "Canvas.Left", "Canvas.Top", "Width", "Height", "Content", "Text", "IsChecked", "SelectedIndex", "SelectedDate" })
                Assert.True(DefaultStyle.IsNonResetProperty(name), name);

            // Canvas.Right answers false although Canvas.Left answers true, and the lower-case
            // "text" answers false, so names are matched with their exact case.
            foreach (var name in new[] { "Background", "FontSize", "Canvas.Right", "text" })
                Assert.False(DefaultStyle.IsNonResetProperty(name), name);
        }
    }
}
