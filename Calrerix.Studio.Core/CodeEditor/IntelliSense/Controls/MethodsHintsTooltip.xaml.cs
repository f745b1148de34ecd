/*
 * Code-behind for a Grid-based tooltip whose layout comes from its XAML; the constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense.Controls
{
    /// <summary>
    /// Interaction logic for MethodsHintsTooltip.xaml
    /// </summary>
    public partial class MethodsHintsTooltip : Grid
    {
        public MethodsHintsTooltip()
        {
            InitializeComponent();
        }
    }
}
