using System.Windows;

namespace Calrerix.Controls.Design
{
    public interface IDesignFormPage
    {
        void AddElement(FrameworkElement control);
        void RemoveElement(FrameworkElement control);
    }

    // holders a list of DesignControl(s)
}
