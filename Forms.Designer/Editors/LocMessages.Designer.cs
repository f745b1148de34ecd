namespace Calrerix.Studio.Editors {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LocMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocMessages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Calrerix.Studio.Editors.LocMessages", typeof(LocMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string CaptionPreset {
            get {
                return ResourceManager.GetString("CaptionPreset", resourceCulture);
            }
        }
        
        internal static string MsgLocPropNotEmpty {
            get {
                return ResourceManager.GetString("MsgLocPropNotEmpty", resourceCulture);
            }
        }
        
        internal static string UndoCut {
            get {
                return ResourceManager.GetString("UndoCut", resourceCulture);
            }
        }
        
        internal static string UndoCut1 {
            get {
                return ResourceManager.GetString("UndoCut1", resourceCulture);
            }
        }
        
        internal static string UndoDelete {
            get {
                return ResourceManager.GetString("UndoDelete", resourceCulture);
            }
        }
        
        internal static string UndoDelete1 {
            get {
                return ResourceManager.GetString("UndoDelete1", resourceCulture);
            }
        }
        
        internal static string UndoDeleteStr {
            get {
                return ResourceManager.GetString("UndoDeleteStr", resourceCulture);
            }
        }
        
        internal static string UndoDeleteStr1 {
            get {
                return ResourceManager.GetString("UndoDeleteStr1", resourceCulture);
            }
        }
        
        internal static string UndoEditName {
            get {
                return ResourceManager.GetString("UndoEditName", resourceCulture);
            }
        }
        
        internal static string UndoEditValue {
            get {
                return ResourceManager.GetString("UndoEditValue", resourceCulture);
            }
        }
        
        internal static string UndoNewProp {
            get {
                return ResourceManager.GetString("UndoNewProp", resourceCulture);
            }
        }
        
        internal static string UndoPaste {
            get {
                return ResourceManager.GetString("UndoPaste", resourceCulture);
            }
        }
        
        internal static string UndoPaste1 {
            get {
                return ResourceManager.GetString("UndoPaste1", resourceCulture);
            }
        }
        
        internal static string UndoPreset {
            get {
                return ResourceManager.GetString("UndoPreset", resourceCulture);
            }
        }
        
        internal static string UndoPreset1 {
            get {
                return ResourceManager.GetString("UndoPreset1", resourceCulture);
            }
        }
        
        internal static string UndoSetValue1 {
            get {
                return ResourceManager.GetString("UndoSetValue1", resourceCulture);
            }
        }
        
        internal static string UndoSetValues {
            get {
                return ResourceManager.GetString("UndoSetValues", resourceCulture);
            }
        }
    }
}
