/*
 * Declares what a design-time container control offers the form designer: setup with its owning
 * form container and type, adding and removing child elements, access to its panel layers and
 * adorner decorator layers, and undo and redo replay keyed by an action key.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Calrerix.Controls.Design
{
    public interface IDesignControlsContainer
    {
        void InitDesign(IDesignFormContainer formDesigner, System.Type containerType);
        /// <summary>
        /// childIndex defaults to -1 when the caller gives no position.
        /// </summary>
        int AddControl(FrameworkElement control, int childIndex = -1);
        int RemoveControl(FrameworkElement control);
        Panel GetActiveDesignerLayer();

        AdornerDecorator GetDecoratorLayer();
        AdornerDecorator GetDecoratorLayer(FrameworkElement forControl);
        IEnumerable<AdornerDecorator> GetAllDecoratorLayers();
        IEnumerable<Panel> GetAllDesignerLayers();
        void Undo(object actionKey, object[] undoData);
        void Redo(object actionKey, object[] redoData);
        void ActivateLayerWith(FrameworkElement element);
    }
}
