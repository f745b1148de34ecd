/*
 * Thumb with an integer State dependency property, defaulting to 0, that its style, fetched by key
 * through ResourceHelper, can react to through triggers or bindings.
 */
using Calrerix.XAML.Designer.Editors.Resources;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
    /// <summary>
    /// Выделяющий тэмб с состоянием.
    /// </summary>
    public class StateThumb : Thumb
    {
        public StateThumb() { }

        public StateThumb(object styleKey) : this()
        {
            Style = ResourceHelper.Default.GetStyle(styleKey);
        }

        public int State
        {
            get { return (int)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Registered once when the type is initialized; the field is private and static, and the
        /// State wrapper reads and writes it.
        /// </summary>
        static DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(int), typeof(StateThumb), new PropertyMetadata(0));
    }
}
