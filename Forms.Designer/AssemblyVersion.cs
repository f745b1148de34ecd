using System;
using System.Reflection;

namespace Calrerix.Studio
{
    public class AssemblyVersion
    {
        /// <summary>
        /// Gets the assembly that contains this class, which is not necessarily the caller's
        /// assembly or the entry assembly.
        /// </summary>
        public AssemblyVersion()
            : this(Assembly.GetExecutingAssembly())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyVersion"/> class.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <exception cref="System.ArgumentNullException">assembly</exception>
        public AssemblyVersion(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            var assemblyProductAttribute = GetFirstAttribute<AssemblyProductAttribute>(assembly);
            if (assemblyProductAttribute != null)
            {
                Product = assemblyProductAttribute.Product;
            }

            var assemblyVersionAttribute = GetFirstAttribute<AssemblyVersionAttribute>(assembly);
            if (assemblyVersionAttribute != null)
            {
                // Keeps the attribute's text exactly as written, so it may differ in form from the
                // fallback below.
                Version = assemblyVersionAttribute.Version;
            }
            else
            {
                // Fallback formats the assembly name's version as dotted parts, e.g. 1.2.0.0.
                Version = assembly.GetName().Version.ToString();
            }

            var assemblyCopyrightAttribute = GetFirstAttribute<AssemblyCopyrightAttribute>(assembly);
            if (assemblyCopyrightAttribute != null)
            {
                Copyright = assemblyCopyrightAttribute.Copyright;
            }

            var assemblyTrademarkAttribute = GetFirstAttribute<AssemblyTrademarkAttribute>(assembly);
            if (assemblyTrademarkAttribute != null)
            {
                TradeMark =  assemblyTrademarkAttribute.Trademark;
            }
        }
        /// <summary>
        /// Gets the product.
        /// </summary>
        /// <value>The product.</value>
        public string Product { get; private set; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; private set; }

        /// <summary>
        /// Gets the copyright.
        /// </summary>
        /// <value>The copyright.</value>
        public string Copyright { get; private set; }

        /// <summary>
        /// Gets the trade mark.
        /// </summary>
        /// <value>The trade mark.</value>
        public string TradeMark { get; private set; }

        private T GetFirstAttribute<T>(Assembly assembly) where T : Attribute
        {
            // The cast works because the array returned for a given attribute type has that
            // element type, not plain object.
            var attributes = (T[]) assembly.GetCustomAttributes(typeof (T), true);
            // Gives null when no such attribute exists. If several exist, only the first is used.
            return attributes.Length > 0 ? attributes[0] : null;
        }
    }
}
