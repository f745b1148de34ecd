/*
 * Declares the form-level services that design controls call back into. These cover page
 * management, placing, moving and resizing elements, metadata lookup, undo registration, outline
 * reporting, cloning, and batched property updates and reinitialization. They also cover image
 * resource storage and form view names.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace Calrerix.Controls.Design
{
    public interface IDesignFormContainer
    {
        // file data
        string Name { get; }

        // form pages
        int PageCount { get; }
        IDesignFormPage AddPage();
        IDesignFormPage InsertPage(int index);
        IDesignFormPage DeletePage(int index);
        int CurrentPageIndex { get; }
        Size GetPageSize(int pageIndex);
        void AddElement(int pageIndex, FrameworkElement control);
        void RemoveElement(FrameworkElement control);
        string GetMetadataValue(string key);
        /// <summary>
        /// Position and size are both nullable, so a caller can pass null for either one.
        /// </summary>
        void MoveAndResizeControl(FrameworkElement control, Point? ptNew, Size? szNew);

        /// <summary>
        /// The sender is an IDesignCustomControl, and its own Undo and Redo take the same actionKey
        /// and object array shapes that are registered here.
        /// </summary>
        void RegisterUndoAction(IDesignCustomControl sender, string actionName, object actionKey, object[] undoData, object[] redoData);
        void Undo(object actionKey, object[] undoData);
        void Redo(object actionKey, object[] redoData);
        /// <summary>
        /// index defaults to -1 when the caller gives no position.
        /// </summary>
        void ReportOutlineAdd(FrameworkElement sender, FrameworkElement child, string childName, int index = -1);
        void ReportOutlineRemove(FrameworkElement sender, int index);
        FrameworkElement CloneControl(FrameworkElement control);
        /// <summary>
        /// BeginPropsUpdate and EndPropsUpdate, like BeginReinitialization and EndReinitialization
        /// below, are declared as Begin and End pairs.
        /// </summary>
        void BeginPropsUpdate();
        void EndPropsUpdate();
        void BeginReinitialization();
        void EndReinitialization();

        // images & resources
        string StoreImageResource(FrameworkElement owner, DependencyProperty ownerProperty, BitmapImage image);
        void RemoveImageResource(FrameworkElement owner, DependencyProperty ownerProperty, BitmapImage image);
        string TryFindImageResource(FrameworkElement owner, DependencyProperty ownerProperty, string imgKeyB64);
        string CreateImageResKey(string originalPath);
        string CurrentFormViewName { get; }
        string[] GetFormViewNames();

        void RefreshAdorners(IDesignControlsContainer container);
    }

    // holders a list of FormPage(s)
}
