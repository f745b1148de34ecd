namespace Calrerix.Studio.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Calrerix.Studio.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string CaptionDelSchemaItem {
            get {
                return ResourceManager.GetString("CaptionDelSchemaItem", resourceCulture);
            }
        }
        
        internal static string CaptionDuplicities {
            get {
                return ResourceManager.GetString("CaptionDuplicities", resourceCulture);
            }
        }
        
        internal static string CaptionExportSchema {
            get {
                return ResourceManager.GetString("CaptionExportSchema", resourceCulture);
            }
        }
        
        internal static string CaptionFileExists {
            get {
                return ResourceManager.GetString("CaptionFileExists", resourceCulture);
            }
        }
        
        internal static string CaptionFolderExists {
            get {
                return ResourceManager.GetString("CaptionFolderExists", resourceCulture);
            }
        }
        
        internal static string CaptionImport {
            get {
                return ResourceManager.GetString("CaptionImport", resourceCulture);
            }
        }
        
        internal static string CaptionImportSchema {
            get {
                return ResourceManager.GetString("CaptionImportSchema", resourceCulture);
            }
        }
        
        internal static string CaptionImportXml {
            get {
                return ResourceManager.GetString("CaptionImportXml", resourceCulture);
            }
        }
        
        internal static string CaptionNote {
            get {
                return ResourceManager.GetString("CaptionNote", resourceCulture);
            }
        }
        
        internal static string CaptionParentSrc {
            get {
                return ResourceManager.GetString("CaptionParentSrc", resourceCulture);
            }
        }
        
        internal static string CaptionPropValueErr {
            get {
                return ResourceManager.GetString("CaptionPropValueErr", resourceCulture);
            }
        }
        
        internal static string CaptionQuestion {
            get {
                return ResourceManager.GetString("CaptionQuestion", resourceCulture);
            }
        }
        
        internal static string CaptionSchemaNewRoot {
            get {
                return ResourceManager.GetString("CaptionSchemaNewRoot", resourceCulture);
            }
        }
        
        internal static string CaptionSchemaNodeMove {
            get {
                return ResourceManager.GetString("CaptionSchemaNodeMove", resourceCulture);
            }
        }
        
        internal static string CaptionStudio {
            get {
                return ResourceManager.GetString("CaptionStudio", resourceCulture);
            }
        }
        
        internal static string CaptionTrouble {
            get {
                return ResourceManager.GetString("CaptionTrouble", resourceCulture);
            }
        }
        
        internal static string CaptionWarning {
            get {
                return ResourceManager.GetString("CaptionWarning", resourceCulture);
            }
        }
        
        internal static string ErrBadItemName {
            get {
                return ResourceManager.GetString("ErrBadItemName", resourceCulture);
            }
        }
        
        internal static string ErrBadProjectType {
            get {
                return ResourceManager.GetString("ErrBadProjectType", resourceCulture);
            }
        }
        
        internal static string ErrBadResUri {
            get {
                return ResourceManager.GetString("ErrBadResUri", resourceCulture);
            }
        }
        
        internal static string ErrColItemPropEmpty {
            get {
                return ResourceManager.GetString("ErrColItemPropEmpty", resourceCulture);
            }
        }
        
        internal static string ErrColItemPropInvalid {
            get {
                return ResourceManager.GetString("ErrColItemPropInvalid", resourceCulture);
            }
        }
        
        internal static string ErrColItemValueNotAllowed {
            get {
                return ResourceManager.GetString("ErrColItemValueNotAllowed", resourceCulture);
            }
        }
        
        internal static string ErrCollection {
            get {
                return ResourceManager.GetString("ErrCollection", resourceCulture);
            }
        }
        
        internal static string ErrConvert {
            get {
                return ResourceManager.GetString("ErrConvert", resourceCulture);
            }
        }
        
        internal static string ErrConvertType {
            get {
                return ResourceManager.GetString("ErrConvertType", resourceCulture);
            }
        }
        
        internal static string ErrCornerRadiusConvert {
            get {
                return ResourceManager.GetString("ErrCornerRadiusConvert", resourceCulture);
            }
        }
        
        internal static string ErrCreateCollItem {
            get {
                return ResourceManager.GetString("ErrCreateCollItem", resourceCulture);
            }
        }
        
        internal static string ErrImportExists {
            get {
                return ResourceManager.GetString("ErrImportExists", resourceCulture);
            }
        }
        
        internal static string ErrImportUnknownType {
            get {
                return ResourceManager.GetString("ErrImportUnknownType", resourceCulture);
            }
        }
        
        internal static string ErrInvalidProjName {
            get {
                return ResourceManager.GetString("ErrInvalidProjName", resourceCulture);
            }
        }
        
        internal static string ErrInvalidProjPath {
            get {
                return ResourceManager.GetString("ErrInvalidProjPath", resourceCulture);
            }
        }
        
        internal static string ErrInvalidSchemaName {
            get {
                return ResourceManager.GetString("ErrInvalidSchemaName", resourceCulture);
            }
        }
        
        internal static string ErrItemExists {
            get {
                return ResourceManager.GetString("ErrItemExists", resourceCulture);
            }
        }
        
        internal static string ErrLengthConvert {
            get {
                return ResourceManager.GetString("ErrLengthConvert", resourceCulture);
            }
        }
        
        internal static string ErrMultiCollectionEditNotSupported {
            get {
                return ResourceManager.GetString("ErrMultiCollectionEditNotSupported", resourceCulture);
            }
        }
        
        internal static string ErrNoCulture {
            get {
                return ResourceManager.GetString("ErrNoCulture", resourceCulture);
            }
        }
        
        internal static string ErrNoFilename {
            get {
                return ResourceManager.GetString("ErrNoFilename", resourceCulture);
            }
        }
        
        internal static string ErrNoFileType {
            get {
                return ResourceManager.GetString("ErrNoFileType", resourceCulture);
            }
        }
        
        internal static string ErrNoFolderName {
            get {
                return ResourceManager.GetString("ErrNoFolderName", resourceCulture);
            }
        }
        
        internal static string ErrNoNodeName {
            get {
                return ResourceManager.GetString("ErrNoNodeName", resourceCulture);
            }
        }
        
        internal static string ErrNoProjectName {
            get {
                return ResourceManager.GetString("ErrNoProjectName", resourceCulture);
            }
        }
        
        internal static string ErrNoProjectPath {
            get {
                return ResourceManager.GetString("ErrNoProjectPath", resourceCulture);
            }
        }
        
        internal static string ErrNoProjectType {
            get {
                return ResourceManager.GetString("ErrNoProjectType", resourceCulture);
            }
        }
        
        internal static string ErrPropValue {
            get {
                return ResourceManager.GetString("ErrPropValue", resourceCulture);
            }
        }
        
        internal static string ErrSchemaAttrExists {
            get {
                return ResourceManager.GetString("ErrSchemaAttrExists", resourceCulture);
            }
        }
        
        internal static string ErrSchemaAttrExistsNS {
            get {
                return ResourceManager.GetString("ErrSchemaAttrExistsNS", resourceCulture);
            }
        }
        
        internal static string ErrSchemaAttrNoCol {
            get {
                return ResourceManager.GetString("ErrSchemaAttrNoCol", resourceCulture);
            }
        }
        
        internal static string ErrSchemaBadRepeatSource {
            get {
                return ResourceManager.GetString("ErrSchemaBadRepeatSource", resourceCulture);
            }
        }
        
        internal static string ErrSchemaElemNoCol {
            get {
                return ResourceManager.GetString("ErrSchemaElemNoCol", resourceCulture);
            }
        }
        
        internal static string ErrSchemaNoRow {
            get {
                return ResourceManager.GetString("ErrSchemaNoRow", resourceCulture);
            }
        }
        
        internal static string ErrThicknessConvert {
            get {
                return ResourceManager.GetString("ErrThicknessConvert", resourceCulture);
            }
        }
        
        internal static string ErrToolsManagerNotInited {
            get {
                return ResourceManager.GetString("ErrToolsManagerNotInited", resourceCulture);
            }
        }
        
        internal static string FilterSerializeSchema {
            get {
                return ResourceManager.GetString("FilterSerializeSchema", resourceCulture);
            }
        }
        
        internal static string MsgDelPrjFromHistory {
            get {
                return ResourceManager.GetString("MsgDelPrjFromHistory", resourceCulture);
            }
        }
        
        internal static string MsgDuplicitiesWarning {
            get {
                return ResourceManager.GetString("MsgDuplicitiesWarning", resourceCulture);
            }
        }
        
        internal static string MsgDuplicityWarning {
            get {
                return ResourceManager.GetString("MsgDuplicityWarning", resourceCulture);
            }
        }
        
        internal static string MsgFormSrvWait {
            get {
                return ResourceManager.GetString("MsgFormSrvWait", resourceCulture);
            }
        }
        
        internal static string MsgGettingLanguages {
            get {
                return ResourceManager.GetString("MsgGettingLanguages", resourceCulture);
            }
        }
        
        internal static string MsgImportSchema {
            get {
                return ResourceManager.GetString("MsgImportSchema", resourceCulture);
            }
        }
        
        internal static string MsgLangLinkDesc {
            get {
                return ResourceManager.GetString("MsgLangLinkDesc", resourceCulture);
            }
        }
        
        internal static string MsgLangLinkDisplay {
            get {
                return ResourceManager.GetString("MsgLangLinkDisplay", resourceCulture);
            }
        }
        
        internal static string MsgNewVersion {
            get {
                return ResourceManager.GetString("MsgNewVersion", resourceCulture);
            }
        }
        
        internal static string MsgNS4Attrs {
            get {
                return ResourceManager.GetString("MsgNS4Attrs", resourceCulture);
            }
        }
        
        internal static string MsgNS4ChildElems {
            get {
                return ResourceManager.GetString("MsgNS4ChildElems", resourceCulture);
            }
        }
        
        internal static string MsgNS4ChildElemsAndAttrs {
            get {
                return ResourceManager.GetString("MsgNS4ChildElemsAndAttrs", resourceCulture);
            }
        }
        
        internal static string MsgPrjLoadItemsRenamed {
            get {
                return ResourceManager.GetString("MsgPrjLoadItemsRenamed", resourceCulture);
            }
        }
        
        internal static string MsgRenameImport {
            get {
                return ResourceManager.GetString("MsgRenameImport", resourceCulture);
            }
        }
        
        internal static string MsgSchemaAttrExists {
            get {
                return ResourceManager.GetString("MsgSchemaAttrExists", resourceCulture);
            }
        }
        
        internal static string MsgSetParentSrc {
            get {
                return ResourceManager.GetString("MsgSetParentSrc", resourceCulture);
            }
        }
        
        internal static string MsgVersionUptodate {
            get {
                return ResourceManager.GetString("MsgVersionUptodate", resourceCulture);
            }
        }
        
        internal static string StrCloseProject {
            get {
                return ResourceManager.GetString("StrCloseProject", resourceCulture);
            }
        }
        
        internal static string StrDeleteItem {
            get {
                return ResourceManager.GetString("StrDeleteItem", resourceCulture);
            }
        }
        
        internal static string StrDelSchemaItem {
            get {
                return ResourceManager.GetString("StrDelSchemaItem", resourceCulture);
            }
        }
        
        internal static string StrDelSchemaItems {
            get {
                return ResourceManager.GetString("StrDelSchemaItems", resourceCulture);
            }
        }
        
        internal static string StrDocOutline {
            get {
                return ResourceManager.GetString("StrDocOutline", resourceCulture);
            }
        }
        
        internal static string StrFileExists {
            get {
                return ResourceManager.GetString("StrFileExists", resourceCulture);
            }
        }
        
        internal static string StrFolderExists {
            get {
                return ResourceManager.GetString("StrFolderExists", resourceCulture);
            }
        }
        
        internal static string StrImportSchema {
            get {
                return ResourceManager.GetString("StrImportSchema", resourceCulture);
            }
        }
        
        internal static string StrLocalizePropsCount {
            get {
                return ResourceManager.GetString("StrLocalizePropsCount", resourceCulture);
            }
        }
        
        internal static string StrLocalizeStringsCount {
            get {
                return ResourceManager.GetString("StrLocalizeStringsCount", resourceCulture);
            }
        }
        
        internal static string StrNewProject {
            get {
                return ResourceManager.GetString("StrNewProject", resourceCulture);
            }
        }
        
        internal static string StrRecycleItem {
            get {
                return ResourceManager.GetString("StrRecycleItem", resourceCulture);
            }
        }
        
        internal static string StrSchemaNewRoot {
            get {
                return ResourceManager.GetString("StrSchemaNewRoot", resourceCulture);
            }
        }
        
        internal static string StrToolbox {
            get {
                return ResourceManager.GetString("StrToolbox", resourceCulture);
            }
        }
        
        internal static string VersionHistory {
            get {
                return ResourceManager.GetString("VersionHistory", resourceCulture);
            }
        }
    }
}
