using System.Windows;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// A div-like panel of the form that is exported as the HTML element named by TagName.
    /// </summary>
    public class HtmlTag : DivPanel
    {
        public static readonly DependencyProperty TagNameProperty =
            DependencyProperty.Register("TagName", typeof(string), typeof(HtmlTag), new PropertyMetadata("div"));

        public string TagName
        {
            get { return (string)GetValue(TagNameProperty); }
            set { SetValue(TagNameProperty, value); }
        }
    }
}
