/*
 * Proxy describing a toolbox item: names, type name, properties-filter flag and a WPF Visual.
 */
using System.Windows.Media;

namespace Calrerix.Studio.Core.Toolbox
{
    public interface IToolboxPropertiesProxy
    {
		bool IsPropertiesFiltered { get; }
        string ProxyName { get; }
        string Name { get; }
        string TypeName { get; }
        Visual GetVisual();
    }
}
