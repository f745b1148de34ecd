using Calrerix.Forms.Silverlight.Controls;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// The XAML namespaces the designer swaps when it loads and saves a form: saved forms name the
    /// Silverlight controls assembly, the designer this WPF build of the controls.
    /// </summary>
    public class ControlsNamespacesTests
    {
        [Fact]
        public void WpfControlsNamespaceNamesThisAssembly()
        {
            Assert.Equal("clr-namespace:Calrerix.Forms.Silverlight.Controls;assembly=Calrerix.Forms.WPFProxySL.Controls", Namespaces.WPFControls);
            // saved forms name the Silverlight assembly; the designer swaps one string for the other
            Assert.NotEqual(Namespaces.SLControls, Namespaces.WPFControls);
            Assert.Equal(Namespaces.WPFControls, Namespaces.SLControls.Replace("assembly=Calrerix.Forms.Silverlight.Controls", "assembly=Calrerix.Forms.WPFProxySL.Controls"));
        }
    }
}
