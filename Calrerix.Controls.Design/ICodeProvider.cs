namespace Calrerix.Controls.Design
{
    /// <summary>
    /// Defines that a control wants to know if the current output codegen framework
    /// </summary>
    public interface ICodeProvider
    {
        ECodeFramework CodeFramework { set; }
    }

    public enum ECodeFramework
    {
        None = 0,
        Silverlight4,
        Wpf4_5 = Wpf4x,
        Wpf4_6 = Wpf4x,    /* WPF 4.5/4.6 have the same framework API */
        Wpf4x = 2,
        WPF = Wpf4x,
        Silverlight = Silverlight4,
        Any = 3,
        Vb = 4
    }
}
