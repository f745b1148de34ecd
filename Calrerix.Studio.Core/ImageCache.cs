using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Calrerix.Studio.Core
{
    public static class ImageCache
    {
        #region Fields

        private static readonly Dictionary<string, ImageSource> _imageCache;

        #endregion


        #region Constructors

        static ImageCache()
        {
            _imageCache = new Dictionary<string, ImageSource>();
        }

        #endregion


        #region Methods

        /// <summary>
        /// Загружает файл изображения и сохраняет его во внутреннем словаре.
        /// </summary>
        /// <param name="filePath">Путь к файлу.</param>
        /// <param name="imageKey">Ключ изображения. Если заполнен, то он возвращает изображения из словаря.</param>
        /// <returns></returns>
        public static ImageSource Load(string filePath, string imageKey)
        {
            if (imageKey != null && _imageCache.ContainsKey(imageKey))
                return _imageCache[imageKey];

            var img = new BitmapImage();
            var stream = Application.GetResourceStream(new Uri(filePath, UriKind.RelativeOrAbsolute));
            img.BeginInit();
            img.StreamSource = stream.Stream;
            img.EndInit();
            img.Freeze();
            if (imageKey != null)
                _imageCache[imageKey] = img;
            return img;
        }

        /// <summary>
        /// Loads an image file from the given assembly and stores it into the internal dictionary.
        /// </summary>
        /// <param name="typeInAssembly">The type of the object whose assembly to get the image file from.</param>
        /// <param name="relativeFilePath">URI to the resource in the type assembly.</param>
        /// <param name="imageKey">Image key. If filled, it returns image instance that has been previously loaded.</param>
        public static ImageSource Load(Type typeInAssembly, string relativeFilePath, string imageKey)
        {
            if (imageKey != null && _imageCache.ContainsKey(imageKey))
                return _imageCache[imageKey];

            if (typeInAssembly == null)
                throw new ArgumentNullException(nameof(typeInAssembly));

            var img = new BitmapImage();
            var stream = Application.GetResourceStream(UriHelper.Create(typeInAssembly, relativeFilePath));
            img.BeginInit();
            img.StreamSource = stream.Stream;
            img.EndInit();
            if (imageKey != null)
                _imageCache[imageKey] = img;
            return img;
        }

        public static ImageSource Get(string imageKey)
        {
            if (_imageCache.ContainsKey(imageKey))
                return _imageCache[imageKey];
            return null;
        }

        /// <summary>
        /// Assigns image instance to the specified image key.
        /// </summary>
        /// <param name="imageKey">Image key.</param>
        /// <param name="image">Image instance.</param>
        public static void Set(string imageKey, ImageSource image)
        {
            _imageCache[imageKey] = image;
        }

        #endregion
    }
}
