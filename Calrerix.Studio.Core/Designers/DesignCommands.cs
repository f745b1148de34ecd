/*
 * Declares the designer's routed commands as public static fields owned by DesignCommands. The
 * commands hold no logic. Controls bind to them, and CommandBinding handlers found by routing
 * through the element tree do the work. Only DeleteControls, Undo and Redo carry keyboard
 * gestures, and the fields are not readonly, so code can reassign them.
 */
using System.Windows.Input;
using System.Windows;

namespace Calrerix.Studio.Core.Designers
{
    /// <summary>
    /// Design's commands.
    /// </summary>
    public class DesignCommands
    {
        /// <summary>
        /// Horizontal alignment. AlignCenterV's Name string is "AlignCenterVert", not the field
        /// name, so code matching commands by Name must use that string.
        /// </summary>
        public static RoutedCommand AlignLeft = new RoutedCommand("AlignLeft", typeof(DesignCommands));
        public static RoutedCommand AlignCenterV = new RoutedCommand("AlignCenterVert", typeof(DesignCommands));
        public static RoutedCommand AlignRight = new RoutedCommand("AlignRight", typeof(DesignCommands));

        /// <summary>
        /// Vertical alignment. Here the name string AlignCenterH matches its field name.
        /// </summary>
        public static RoutedCommand AlignTop = new RoutedCommand("AlignTop", typeof(DesignCommands));
        public static RoutedCommand AlignCenterH = new RoutedCommand("AlignCenterH", typeof(DesignCommands));
        public static RoutedCommand AlignBottom = new RoutedCommand("AlignBottom", typeof(DesignCommands));

        /// <summary>
        /// Size-matching commands for the horizontal, vertical and both dimensions.
        /// </summary>
        public static RoutedCommand ResizeHorz = new RoutedCommand("ResizeHorz", typeof(DesignCommands));
        public static RoutedCommand ResizeVert = new RoutedCommand("ResizeVert", typeof(DesignCommands));
        public static RoutedCommand Resize = new RoutedCommand("Resize", typeof(DesignCommands));

        /// <summary>
        /// Snapping along each axis.
        /// </summary>
        public static RoutedCommand SnapHorz = new RoutedCommand("SnapHorz", typeof(DesignCommands));
        public static RoutedCommand SnapVert = new RoutedCommand("SnapVert", typeof(DesignCommands));

        /// <summary>
        /// Z-order changes for selected elements.
        /// </summary>
        public static RoutedCommand BringToFront = new RoutedCommand("BringToFront", typeof(DesignCommands));
        public static RoutedCommand SendToBack = new RoutedCommand("SendToBack", typeof(DesignCommands));

        public static RoutedCommand Minimize = new RoutedCommand("Minimize", typeof(DesignCommands));
        public static RoutedCommand Restore = new RoutedCommand("Restore", typeof(DesignCommands));

        /// <summary>
        /// Its Name, "Grid", is also the name of a WPF panel type, so keep it apart from that type
        /// in lookups.
        /// </summary>
        public static RoutedCommand Grid = new RoutedCommand("Grid", typeof(DesignCommands));

        /// <summary>
        /// Pressing Delete invokes this command only when a focused element on the route has a
        /// CommandBinding for it.
        /// </summary>
        public static RoutedCommand DeleteControls = new RoutedCommand("DeleteControls", typeof(DesignCommands), new InputGestureCollection() { new KeyGesture(Key.Delete) });

        public static RoutedCommand Validations = new RoutedCommand("Validations", typeof(DesignCommands));
        public static RoutedCommand DelValidations = new RoutedCommand("DelValidations", typeof(DesignCommands));

        /// <summary>
        /// Page management, including insertion relative to the current page and moving to the next
        /// or previous page.
        /// </summary>
        public static RoutedCommand AddPage = new RoutedCommand("AddPage", typeof(DesignCommands));
        public static RoutedCommand InsertPageAfter = new RoutedCommand("InsertPageAfter", typeof(DesignCommands));
        public static RoutedCommand InsertPageBefore = new RoutedCommand("InsertPageBefore", typeof(DesignCommands));
        public static RoutedCommand DeletePage = new RoutedCommand("DeletePage", typeof(DesignCommands));
        public static RoutedCommand NextPage = new RoutedCommand("NextPage", typeof(DesignCommands));
        public static RoutedCommand PreviousPage = new RoutedCommand("PreviousPage", typeof(DesignCommands));

        /// <summary>
        /// Import and export of designs and styles, plus publishing.
        /// </summary>
        public static RoutedCommand Export = new RoutedCommand("Export", typeof(DesignCommands));
        public static RoutedCommand Import = new RoutedCommand("Import", typeof(DesignCommands));
        public static RoutedCommand Publish = new RoutedCommand("Publish", typeof(DesignCommands));
        public static RoutedCommand ExportStyles = new RoutedCommand("ExportStyles", typeof(DesignCommands));
        public static RoutedCommand ImportStyles = new RoutedCommand("ImportStyles", typeof(DesignCommands));

        public static RoutedCommand Localize = new RoutedCommand("Localize", typeof(DesignCommands));

        /// <summary>
        /// Metadata editing and a copy-paste pair.
        /// </summary>
        public static RoutedCommand EditMetadata = new RoutedCommand("EditMetadata", typeof(DesignCommands));
        public static RoutedCommand CopyMetadata = new RoutedCommand("CopyMetadata", typeof(DesignCommands));
        public static RoutedCommand PasteMetadata = new RoutedCommand("PasteMetadata", typeof(DesignCommands));

        /// <summary>
        /// A store and apply pair for styles.
        /// </summary>
        public static RoutedCommand StoreStyle = new RoutedCommand("StoreStyle", typeof(DesignCommands));
        public static RoutedCommand ApplyStyle = new RoutedCommand("ApplyStyle", typeof(DesignCommands));

        public static RoutedCommand References = new RoutedCommand("References", typeof(DesignCommands));

        public static RoutedCommand CustomCommand = new RoutedCommand("CustomCommand", typeof(DesignCommands));

        public static RoutedCommand Download = new RoutedCommand("Download", typeof(DesignCommands));
        public static RoutedCommand Upload = new RoutedCommand("Upload", typeof(DesignCommands));

        /// <summary>
        /// These are separate from ApplicationCommands.Undo and ApplicationCommands.Redo. Bindings
        /// for the built-in commands will not handle Ctrl+Z or Ctrl+Y routed through these
        /// commands.
        /// </summary>
        public static RoutedCommand Undo = new RoutedCommand("Undo", typeof(DesignCommands), new InputGestureCollection() { new KeyGesture(Key.Z, ModifierKeys.Control) });
        public static RoutedCommand Redo = new RoutedCommand("Redo", typeof(DesignCommands), new InputGestureCollection() { new KeyGesture(Key.Y, ModifierKeys.Control) });

        /// <summary>
        /// Toggles borders for a single tool or for all tools.
        /// </summary>
        public static RoutedCommand ToolBorder = new RoutedCommand("ToolBorder", typeof(DesignCommands));
        public static RoutedCommand ToolBordersAll = new RoutedCommand("ToolBordersAll", typeof(DesignCommands));
    }

}
