using System.Windows;

namespace Calrerix.Forms.Silverlight.Render.Interfaces
{
    /* Event data of the form-runtime events declared in Calrerix.Forms.WPFProxySL.Render.Interfaces.cs.
     * The designer only declares these events; it never raises them, so the data carry nothing beyond
     * the routed event information.
    */

    public class FormValidationEventArgs : RoutedEventArgs
    {
    }

    public class FormPageChangedEventArgs : RoutedEventArgs
    {
    }

    public class FormPageChangingEventArgs : RoutedEventArgs
    {
    }

    public class FormCultureEventArgs : RoutedEventArgs
    {
    }

    public class FormDataEventArgs : RoutedEventArgs
    {
    }

    public class FormDataTransformEventArgs : RoutedEventArgs
    {
    }
}
