/*
 * Records, for each BitmapImage, which FrameworkElement instances show it and through which
 * dependency properties, as a three-level map from image to element to property list. Store adds a
 * pair and returns a key built from the image's source path. Remove drops pairs, prunes any
 * element or image left with no properties, and reports when nothing is left. Images and Find read
 * the same map, and CopyFrom duplicates its structure for a separate cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Calrerix.Studio.Core
{
    public class ResourcesImageCache
    {
        /// <summary>
        /// Image to element to property list. Store creates the inner levels on demand, and Remove
        /// deletes any element or image entry whose list becomes empty.
        /// </summary>
        private Dictionary<BitmapImage, IDictionary<FrameworkElement, IList<DependencyProperty>>> _imagesCache;
        /// <summary>
        /// Prepended to every key by CreateKey.
        /// </summary>
        private string _resKeyPrefix;
        /// <summary>
        /// Словарь (ключ, изображение).
        /// </summary>
        public IDictionary<string, BitmapImage> Images
        {
            // Builds a new dictionary on each call, so later changes to the cache do not affect
            // the returned one. Two images whose original paths differ only in case get the same
            // key, and the one enumerated last wins.
            get
            {
                var result = new Dictionary<string, BitmapImage>(_imagesCache.Count);
                foreach (var i in _imagesCache.Keys)
                {
                    result[CreateKey(i.UriSource.OriginalString)] = i;
                }
                return result;
            }
        }

        #region Constructors

        /// <summary>
        /// A null prefix is not rejected; string.Format renders it as empty in CreateKey.
        /// </summary>
        public ResourcesImageCache(string resourcesKeyPrefix)
        {
            _resKeyPrefix = resourcesKeyPrefix;
            _imagesCache = new Dictionary<BitmapImage, IDictionary<FrameworkElement, IList<DependencyProperty>>>();
        }

        /// <summary>
        /// The inner dictionaries and property lists are new, so editing one cache does not change
        /// the other, but the image, element and property objects themselves are shared.
        /// </summary>
        private ResourcesImageCache(ResourcesImageCache otherCache) : this(otherCache._resKeyPrefix)
        {
            foreach (var i in otherCache._imagesCache)
            {
                var rec = new Dictionary<FrameworkElement, IList<DependencyProperty>>(i.Value.Count);
                foreach (var o in i.Value)
                    rec.Add(o.Key, new List<DependencyProperty>(o.Value));
                _imagesCache.Add(i.Key, rec);
            }
        }

        #endregion


        #region Public methods
        /// <summary>
        /// Forgets all bindings only; the elements' property values are not touched.
        /// </summary>
        public void Clear()
        {
            _imagesCache.Clear();
        }

        /// <summary>
        /// Сохраняет связку "элемент-свойство" с изображением. Если изображение уже было сохранено, связка добавляется в хранилище друзей изображения.
        /// </summary>
        /// <param name="owner">Объект-носитель изображения (UIElement).</param>
        /// <param name="ownerProperty">Свойство, которое хранит изображение. Должно быть типа ImageSource.</param>
        /// <param name="image">Изображение.</param>
        /// <returns>Ключ для отложенного хранения изображения.</returns>
        public string Store(FrameworkElement owner, DependencyProperty ownerProperty, BitmapImage image)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            if (ownerProperty == null)
                throw new ArgumentNullException(nameof(ownerProperty));
            if (image == null)
                throw new ArgumentNullException(nameof(image));


            IDictionary<FrameworkElement, IList<DependencyProperty>> rec;
            // The first Store for an image creates its record with room for one element.
            if (!_imagesCache.TryGetValue(image, out rec))
            {
                rec = new Dictionary<FrameworkElement, IList<DependencyProperty>>(1);
                _imagesCache[image] = rec;
            }

            IList<DependencyProperty> friends;
            if (!rec.TryGetValue(owner, out friends))
            {
                friends = new List<DependencyProperty>(1);
                rec[owner] = friends;
            }

            // Storing the same image, element and property again keeps a single entry.
            if (!friends.Contains(ownerProperty))
                friends.Add(ownerProperty);

            // The key comes from the image's UriSource, so an image without one throws here, after
            // the pair has already been recorded.
            return CreateKey(image.UriSource.OriginalString);
        }

        /// <summary>
        /// Удаляет из кэша связку "элемент-свойство" у связки изображение. Если количество носителей изображения равно 0, изображение удаляется из кэша.
        /// </summary>
        /// <param name="owner">Объект-носитель изображения (UIElement).</param>
        /// <param name="ownerProperty">Свойство, которое хранит изображение. Должно быть типа ImageSource.</param>
        /// <param name="image">Изображение. Если null, то будут удалены изображения, которые принадлежат указанным параметрам в свойствах.</param>
        /// <returns>True - если кэш опустел.</returns>
        public bool Remove(FrameworkElement owner, DependencyProperty ownerProperty, BitmapImage image)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            if (ownerProperty == null)
                throw new ArgumentNullException(nameof(ownerProperty));

            // With no image given, every image is scanned. Example: if image A is shown by element
            // E through P and Q, Remove(E, P, null) leaves A→E→[Q], and Remove(E, Q, null) then
            // deletes E and A.
            if (image == null)
            {
                // удаляем свойство у всех изображений
                var images = new BitmapImage[_imagesCache.Count];
                // Keys are copied to arrays first, because removing dictionary entries while
                // enumerating its Keys would throw.
                _imagesCache.Keys.CopyTo(images, 0);
                foreach (var i in images)
                {
                    var rec = _imagesCache[i];
                    var owners = new FrameworkElement[rec.Count];
                    rec.Keys.CopyTo(owners, 0);
                    foreach (var o in owners)
                    {
                        var friends = rec[o];
                        // In this branch the owner argument only passes the null check; the
                        // property is removed under every element that lists it.
                        if (friends.Contains(ownerProperty))
                        {
                            friends.Remove(ownerProperty);
                            if (friends.Count == 0)
                            {
                                rec.Remove(o);
                                if (rec.Count == 0)
                                {
                                    _imagesCache.Remove(i);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                IDictionary<FrameworkElement, IList<DependencyProperty>> rec;
                // An unknown image or owner is ignored without error.
                if (_imagesCache.TryGetValue(image, out rec))
                {
                    IList<DependencyProperty> friends;
                    if (rec.TryGetValue(owner, out friends))
                    {
                        friends.Remove(ownerProperty);
                        if (friends.Count == 0)
                        {
                            rec.Remove(owner);
                            if (rec.Count == 0)
                            {
                                _imagesCache.Remove(image);
                            }
                        }
                    }
                }
            }
            // Also true when the cache was already empty before the call.
            return _imagesCache.Count == 0;
        }

        /// <summary>
        /// Ищет изображение по оригинальному пути.
        /// </summary>
        /// <param name="originalPath"></param>
        /// <returns><c>true</c> if it was found.</returns>
        public bool Find(string originalPath)
        {
            // Compares the original path strings while ignoring case.
            return _imagesCache.Keys.
                                FirstOrDefault(i => string.Compare(i.UriSource.OriginalString, originalPath, true) == 0) != null;
        }

        /// <summary>
        /// Creates a cache copying from its another instance.
        /// </summary>
        /// <param name="otherCache"></param>
        /// <returns></returns>
        public static ResourcesImageCache CopyFrom(ResourcesImageCache otherCache)
        {
            if (otherCache == null)
                throw new ArgumentNullException(nameof(otherCache));

            // Goes through the private constructor, which rebuilds the nested collections.
            return new ResourcesImageCache(otherCache);
        }

        #endregion


        #region Helper methods

        public string CreateKey(string originalImagePath)
        {
            // Lower-casing makes the key ignore case, as Find does. The hash is written in hex
            // after the prefix: with prefix "img", a hash of 255 gives "imgFF", and -1 gives
            // "imgFFFFFFFF".
            return string.Format("{0}{1:X}", _resKeyPrefix, originalImagePath.ToLower().GetHashCode());
        }

        #endregion
    }
}
