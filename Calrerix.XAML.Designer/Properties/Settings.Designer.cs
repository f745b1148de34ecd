namespace Calrerix.XAML.Designer.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int ControlsCoordsDecimals {
            get {
                return ((int)(this["ControlsCoordsDecimals"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int XSchemaDropLabelSpace {
            get {
                return ((int)(this["XSchemaDropLabelSpace"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public int XSchemaDropControlSpace {
            get {
                return ((int)(this["XSchemaDropControlSpace"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Horizontal")]
        public global::Calrerix.Studio.Core.Designers.DropDirection XSchemaDropDefaultDirection {
            get {
                return ((global::Calrerix.Studio.Core.Designers.DropDirection)(this["XSchemaDropDefaultDirection"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Above")]
        public global::Calrerix.Studio.Core.Designers.LabelPlacement XSchemaDropDefaultLabelPlace {
            get {
                return ((global::Calrerix.Studio.Core.Designers.LabelPlacement)(this["XSchemaDropDefaultLabelPlace"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseCoordinatesRounding {
            get {
                return ((bool)(this["UseCoordinatesRounding"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("24")]
        public double FormGridSize {
            get {
                return ((double)(this["FormGridSize"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LightGray")]
        public string FormGridColor {
            get {
                return ((string)(this["FormGridColor"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Dot")]
        public global::Calrerix.Studio.Core.Designers.LineStyle FormGridLineStyle {
            get {
                return ((global::Calrerix.Studio.Core.Designers.LineStyle)(this["FormGridLineStyle"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int FormGridSuperSquares {
            get {
                return ((int)(this["FormGridSuperSquares"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DarkGray")]
        public string FormGridSuperColor {
            get {
                return ((string)(this["FormGridSuperColor"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FormGridUseSupergrid {
            get {
                return ((bool)(this["FormGridUseSupergrid"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7")]
        public double FormGridSnapProximity {
            get {
                return ((double)(this["FormGridSnapProximity"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid LastFormPublishFolderUid {
            get {
                return ((global::System.Guid)(this["LastFormPublishFolderUid"]));
            }
            set {
                this["LastFormPublishFolderUid"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FormIsGridVisible {
            get {
                return ((bool)(this["FormIsGridVisible"]));
            }
            set {
                this["FormIsGridVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastReferenceFolder {
            get {
                return ((string)(this["LastReferenceFolder"]));
            }
            set {
                this["LastReferenceFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Px")]
        public global::Calrerix.Studio.Core.Designers.FontSizeUnit DefaultFontSizeUnits {
            get {
                return ((global::Calrerix.Studio.Core.Designers.FontSizeUnit)(this["DefaultFontSizeUnits"]));
            }
            set {
                this["DefaultFontSizeUnits"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Before")]
        public global::Calrerix.Studio.Core.Designers.LabelPlacementDiv XSchemaDropDefaultDivLabelPlace {
            get {
                return ((global::Calrerix.Studio.Core.Designers.LabelPlacementDiv)(this["XSchemaDropDefaultDivLabelPlace"]));
            }
            set {
                this["XSchemaDropDefaultDivLabelPlace"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool XSchemaDropDefaultDivLabelInDiv {
            get {
                return ((bool)(this["XSchemaDropDefaultDivLabelInDiv"]));
            }
            set {
                this["XSchemaDropDefaultDivLabelInDiv"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool XSchemaDropDefaultDivControlInDiv {
            get {
                return ((bool)(this["XSchemaDropDefaultDivControlInDiv"]));
            }
            set {
                this["XSchemaDropDefaultDivControlInDiv"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool XSchemaDropDefaultDivBothInDiv {
            get {
                return ((bool)(this["XSchemaDropDefaultDivBothInDiv"]));
            }
            set {
                this["XSchemaDropDefaultDivBothInDiv"] = value;
            }
        }
    }
}
