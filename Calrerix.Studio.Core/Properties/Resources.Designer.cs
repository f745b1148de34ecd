//------------------------------------------------------------------------------
// Strongly-typed access to Properties/Resources.resx, in the shape of the usual generated
// designer class. Keep it in step with the .resx. The cursor entries are stored as Base64 text
// (string-only resx) and returned as the bytes of the .cur file.
//------------------------------------------------------------------------------

namespace Calrerix.Studio.Core.Properties {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Calrerix.Studio.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Validation.
        /// </summary>
        internal static string CtnFormValidate {
            get {
                return ResourceManager.GetString("CtnFormValidate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] CursorDrag {
            get {
                return global::System.Convert.FromBase64String(ResourceManager.GetString("CursorDrag", resourceCulture));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] CursorDragCopy {
            get {
                return global::System.Convert.FromBase64String(ResourceManager.GetString("CursorDragCopy", resourceCulture));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A name must not contain any of these characters: {0}. It must not be one of the reserved names {1}, and it must not be {2}..
        /// </summary>
        internal static string ErrBadItemName {
            get {
                return ResourceManager.GetString("ErrBadItemName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The toolbar "{0}" was not found in the application resources..
        /// </summary>
        internal static string ErrBadToolbar {
            get {
                return ResourceManager.GetString("ErrBadToolbar", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please correct the following errors:.
        /// </summary>
        internal static string ErrFormValidate {
            get {
                return ResourceManager.GetString("ErrFormValidate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid source XPath "{0}": row[n] or row[*] is expected, optionally followed by /column[@name='name']..
        /// </summary>
        internal static string ErrInvalidSrcXPath {
            get {
                return ResourceManager.GetString("ErrInvalidSrcXPath", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Only items of type {0} can be added..
        /// </summary>
        internal static string ErrItemTypeAdd {
            get {
                return ResourceManager.GetString("ErrItemTypeAdd", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A schema node of type {0} cannot be a child node..
        /// </summary>
        internal static string ErrNodeCollBadNodeType {
            get {
                return ResourceManager.GetString("ErrNodeCollBadNodeType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The schema node belongs to another schema..
        /// </summary>
        internal static string ErrNodeCollDiffSchemas {
            get {
                return ResourceManager.GetString("ErrNodeCollDiffSchemas", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A schema node can only be replaced by a node of the same type..
        /// </summary>
        internal static string ErrNodeCollDiffTypes {
            get {
                return ResourceManager.GetString("ErrNodeCollDiffTypes", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The index to insert the {0} node at is out of range..
        /// </summary>
        internal static string ErrNodeCollIdxOOR {
            get {
                return ResourceManager.GetString("ErrNodeCollIdxOOR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The stack is empty..
        /// </summary>
        internal static string ErrStackEmpty {
            get {
                return ResourceManager.GetString("ErrStackEmpty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to "{0}" must not be empty..
        /// </summary>
        internal static string ErrValueEmpty {
            get {
                return ResourceManager.GetString("ErrValueEmpty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to "{0}" must be between {1} and {2}..
        /// </summary>
        internal static string ErrValueInterval {
            get {
                return ResourceManager.GetString("ErrValueInterval", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to "{0}" must be set..
        /// </summary>
        internal static string ErrValueNull {
            get {
                return ResourceManager.GetString("ErrValueNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to  or .
        /// </summary>
        internal static string StrOr {
            get {
                return ResourceManager.GetString("StrOr", resourceCulture);
            }
        }
    }
}
