using System;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Markup;

namespace Calrerix.Studio.Core
{
    public static class UriHelper
    {
        #region Methods

        /// <summary>
        /// Creates URI to the folder in the assembly where the specified type is located, e.g.: "TipItem.png".
        /// </summary>
        /// <param name="typeInAssembly">The type whose assembly to get URI for.</param>
        /// <returns>Relative URI.</returns>
        public static Uri Create(Type typeInAssembly)
        {
            if (typeInAssembly == null)
                return null;

            var fileName = Path.GetFileNameWithoutExtension(typeInAssembly.Module.Name);
            var uri = new Uri($"{fileName};component/", UriKind.Relative);
            return uri;
        }

        /// <summary>
        /// Creates URI to the specified file in the assembly where the specified type is located, e.g.: "TipItem.png".
        /// </summary>
        /// <param name="typeInAssembly">The type whose assembly to get URI for.</param>
        /// <param name="uriRelative">URI to the resource in the type assembly.</param>
        /// <returns>Relative URI.</returns>
        /// <exception cref="System.ArgumentNullException">uriRelative</exception>
        public static Uri Create(Type typeInAssembly, string uriRelative)
        {
            if (typeInAssembly == null)
                return null;

            var uri = Create(typeInAssembly)?.ToString() + uriRelative.Replace('\\', '/').TrimStart('/');
            return new Uri(uri, UriKind.Relative);
        }

        /// <summary>
        /// Appends a part of URI to the specified URI.
        /// </summary>
        /// <param name="uriBase">Base URI.</param>
        /// <param name="uriRelative">Additional part of URI.</param>
        /// <returns></returns>
        public static Uri Append(Uri uriBase, string uriRelative)
        {
            if (uriBase == null)
                return null;

            var uri = (uriBase.IsAbsoluteUri ? uriBase.AbsoluteUri : uriBase.OriginalString) + uriRelative.Replace('\\', '/').TrimStart('/');
            return new Uri(uri, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Добавляет часть пути к пути.
        /// </summary>
        /// <param name="uri">URI.</param>
        /// <param name="uriPart">Часть пути.</param>
        /// <returns></returns>
        public static Uri Combine(this Uri uri, string uriPart)
        {
            return new Uri($"{uri.AbsoluteUri.TrimEnd('/')}/{uriPart.TrimStart('/')}");
        }

        #endregion
    }
}
