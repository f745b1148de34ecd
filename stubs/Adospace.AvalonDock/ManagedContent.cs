// Stand-in for the AvalonDock docking library (not served): only the members this project calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace Adospace.AvalonDock
{
    /// <summary>
    /// A content shown as one tab of a <see cref="Pane"/>: a title, an icon, and whether it is the active
    /// content of its <see cref="DockingManager"/>.
    /// </summary>
    public abstract class ManagedContent : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(ManagedContent));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(ManagedContent));

        private bool _isActiveContent;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>Shown before the title in the tab (an <see cref="Image"/> as a rule).</summary>
        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>The pane this content is a tab of; null while it is not shown.</summary>
        public Pane ContainerPane { get; internal set; }

        /// <summary>Whether this is the content the user works in (set by the <see cref="DockingManager"/>).</summary>
        public bool IsActiveContent
        {
            get { return _isActiveContent; }
            internal set
            {
                if (_isActiveContent == value)
                    return;
                _isActiveContent = value;
                IsActiveContentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsActiveContentChanged;

        /// <summary>The name this content is found by when a layout is restored.</summary>
        internal string LayoutName
        {
            get { return string.IsNullOrEmpty(Name) ? GetType().FullName : Name; }
        }

        /// <summary>
        /// Makes this the active content of its manager and brings its tab to the front.
        /// Does nothing while the content is not shown.
        /// </summary>
        public void SetAsActive()
        {
            Pane pane = ContainerPane;
            DockingManager manager = pane?.GetManager();
            if (manager == null)
                return;
            pane.Select(this);
            manager.ActiveContent = this;
        }

        /// <summary>
        /// Writes the attributes of this content's layout element; derived contents add their own.
        /// </summary>
        public virtual void SaveLayout(XmlWriter storeWriter)
        {
            storeWriter.WriteAttributeString("Name", LayoutName);
            storeWriter.WriteAttributeString("IsSelected", (ContainerPane != null && ContainerPane.SelectedContent == this).ToString());
        }

        /// <summary>
        /// Reads back what <see cref="SaveLayout"/> wrote.
        /// </summary>
        public virtual void RestoreLayout(XmlElement contentElement)
        {
            if (ContainerPane != null && contentElement.HasAttribute("IsSelected") && Convert.ToBoolean(contentElement.GetAttribute("IsSelected")))
                ContainerPane.Select(this);
        }
    }
}
