/*
 * Declares how a custom design control builds a separate object for saving, adjusts it before save
 * and after load, replays undo and redo, and binds to its form container.
 */
using System.Windows;

namespace Calrerix.Controls.Design
{
    public interface IDesignCustomControl
    {
        FrameworkElement CreateSerializedObject();
        void ConfigureForSave(FrameworkElement serializedObject);
        void ConfigureFromLoad(FrameworkElement loadedObject);
        void Undo(object actionKey, object[] undoData);
        void Redo(object actionKey, object[] redoData);
        void InitDesign(IDesignFormContainer formContainer);
    }
}
