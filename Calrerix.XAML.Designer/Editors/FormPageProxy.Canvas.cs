using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core.Toolbox;

namespace Calrerix.XAML.Designer.Editors
{
    /// <summary>
    /// Object shown in the property grid when no control is focused: the properties of the
    /// current form page (page size, background of its design panel).
    /// </summary>
    internal class FormPageCanvasProxy : IToolboxPropertiesProxy
    {
        private readonly IFormDesigner _designer;
        private Panel _designPanel;

        public FormPageCanvasProxy(IFormDesigner designer)
        {
            _designer = designer;
        }

        #region IToolboxPropertiesProxy

        public virtual string TypeName => "Canvas Page";

        public bool IsPropertiesFiltered => false;

        public string ProxyName => Page?.Name;

        public string Name => Page?.Name;

        public Visual GetVisual()
        {
            return _designPanel;
        }

        #endregion

        #region Page properties

        /// <summary>Width of the current page.</summary>
        public double Width
        {
            get { return Page != null ? Page.Width : double.NaN; }
            set
            {
                var page = Page;
                if (page != null)
                {
                    page.Width = value;
                    _designer.PreparePageForEdit(page, false);
                }
            }
        }

        /// <summary>Height of the current page.</summary>
        public double Height
        {
            get { return Page != null ? Page.Height : double.NaN; }
            set
            {
                var page = Page;
                if (page != null)
                {
                    page.Height = value;
                    _designer.PreparePageForEdit(page, false);
                }
            }
        }

        /// <summary>Background of the current page (its design panel).</summary>
        public Brush Background
        {
            get { return _designPanel?.Background; }
            set
            {
                if (_designPanel != null)
                    _designPanel.Background = value;
            }
        }

        #endregion

        /// <summary>
        /// The page the proxy edits from now on: the page holding the given design panel.
        /// </summary>
        public void SetCurrentPage(Panel designPanel)
        {
            _designPanel = designPanel;
        }

        /// <summary>
        /// Page properties as a style (the default style of new pages).
        /// </summary>
        public Style GetStyle()
        {
            var style = new Style(typeof(NDFormPage));
            if (Page != null)
            {
                style.Setters.Add(new Setter(FrameworkElement.WidthProperty, Width));
                style.Setters.Add(new Setter(FrameworkElement.HeightProperty, Height));
            }
            if (Background != null)
                style.Setters.Add(new Setter(Control.BackgroundProperty, Background));
            return style;
        }

        /// <summary>
        /// Applies the page properties stored in a style to the current page.
        /// </summary>
        public void SetPropsFromStyle(Style style)
        {
            foreach (Setter setter in style.Setters.OfType<Setter>())
            {
                if (setter.Property == FrameworkElement.WidthProperty)
                    Width = Convert.ToDouble(setter.Value, CultureInfo.InvariantCulture);
                else if (setter.Property == FrameworkElement.HeightProperty)
                    Height = Convert.ToDouble(setter.Value, CultureInfo.InvariantCulture);
                else if (setter.Property == Control.BackgroundProperty || setter.Property == Panel.BackgroundProperty)
                    Background = setter.Value as Brush;
            }
        }

        /// <summary>
        /// The page that holds the design panel (directly or through its AdornerDecorator).
        /// </summary>
        private NDFormPage Page
        {
            get
            {
                for (var parent = _designPanel?.Parent; parent != null; parent = (parent as FrameworkElement)?.Parent)
                {
                    if (parent is NDFormPage page)
                        return page;
                }
                return null;
            }
        }
    }
}
