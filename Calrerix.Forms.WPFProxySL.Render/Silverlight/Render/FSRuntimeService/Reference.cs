namespace Calrerix.Forms.Silverlight.Render.FSRuntimeService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class RuntimeServiceClient : System.ServiceModel.ClientBase<Calrerix.Forms.Silverlight.Render.FSRuntimeService.IRuntimeService>, Calrerix.Forms.Silverlight.Render.FSRuntimeService.IRuntimeService {
        
        public RuntimeServiceClient() {
        }
        
        public RuntimeServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public RuntimeServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RuntimeServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RuntimeServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Collections.Generic.List<string> GetCultures() {
            return base.Channel.GetCultures();
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetCulturesAsync() {
            return base.Channel.GetCulturesAsync();
        }
        
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateLocalization> GetTemplateCultures(string uid, string version) {
            return base.Channel.GetTemplateCultures(uid, version);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateLocalization>> GetTemplateCulturesAsync(string uid, string version) {
            return base.Channel.GetTemplateCulturesAsync(uid, version);
        }
        
        public void GetTemplateMetadataCORS(string uid, string version) {
            base.Channel.GetTemplateMetadataCORS(uid, version);
        }
        
        public System.Threading.Tasks.Task GetTemplateMetadataCORSAsync(string uid, string version) {
            return base.Channel.GetTemplateMetadataCORSAsync(uid, version);
        }
        
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Metadata> GetTemplateMetadata(string uid, string version) {
            return base.Channel.GetTemplateMetadata(uid, version);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Metadata>> GetTemplateMetadataAsync(string uid, string version) {
            return base.Channel.GetTemplateMetadataAsync(uid, version);
        }
        
        public void GetTemplateViewMetadataCORS(string uid, string version, string viewName) {
            base.Channel.GetTemplateViewMetadataCORS(uid, version, viewName);
        }
        
        public System.Threading.Tasks.Task GetTemplateViewMetadataCORSAsync(string uid, string version, string viewName) {
            return base.Channel.GetTemplateViewMetadataCORSAsync(uid, version, viewName);
        }
        
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Metadata> GetTemplateViewMetadata(string uid, string version, string viewName) {
            return base.Channel.GetTemplateViewMetadata(uid, version, viewName);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Metadata>> GetTemplateViewMetadataAsync(string uid, string version, string viewName) {
            return base.Channel.GetTemplateViewMetadataAsync(uid, version, viewName);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplate(string uid, string version) {
            return base.Channel.LoadFormTemplate(uid, version);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateAsync(string uid, string version) {
            return base.Channel.LoadFormTemplateAsync(uid, version);
        }
        
        public void LoadFormTemplateByFormatCORS(string uid, string version, string templateFormat) {
            base.Channel.LoadFormTemplateByFormatCORS(uid, version, templateFormat);
        }
        
        public System.Threading.Tasks.Task LoadFormTemplateByFormatCORSAsync(string uid, string version, string templateFormat) {
            return base.Channel.LoadFormTemplateByFormatCORSAsync(uid, version, templateFormat);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateByFormat(string uid, string version, string templateFormat) {
            return base.Channel.LoadFormTemplateByFormat(uid, version, templateFormat);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateByFormatAsync(string uid, string version, string templateFormat) {
            return base.Channel.LoadFormTemplateByFormatAsync(uid, version, templateFormat);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateByLabel(string uid, string version, string versionLabel) {
            return base.Channel.LoadFormTemplateByLabel(uid, version, versionLabel);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateByLabelAsync(string uid, string version, string versionLabel) {
            return base.Channel.LoadFormTemplateByLabelAsync(uid, version, versionLabel);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateLastVersion(string uid) {
            return base.Channel.LoadFormTemplateLastVersion(uid);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateLastVersionAsync(string uid) {
            return base.Channel.LoadFormTemplateLastVersionAsync(uid);
        }
        
        public void LoadFormTemplateLastVersionCORS(string uid, string templateFormat) {
            base.Channel.LoadFormTemplateLastVersionCORS(uid, templateFormat);
        }
        
        public System.Threading.Tasks.Task LoadFormTemplateLastVersionCORSAsync(string uid, string templateFormat) {
            return base.Channel.LoadFormTemplateLastVersionCORSAsync(uid, templateFormat);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateLastVersionByFormat(string uid, string templateFormat) {
            return base.Channel.LoadFormTemplateLastVersionByFormat(uid, templateFormat);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateLastVersionByFormatAsync(string uid, string templateFormat) {
            return base.Channel.LoadFormTemplateLastVersionByFormatAsync(uid, templateFormat);
        }
        
        public void DeleteData(string uid) {
            base.Channel.DeleteData(uid);
        }
        
        public System.Threading.Tasks.Task DeleteDataAsync(string uid) {
            return base.Channel.DeleteDataAsync(uid);
        }
        
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateData> LoadData(string dataUid, string templateUid, string templateVersion, string viewName) {
            return base.Channel.LoadData(dataUid, templateUid, templateVersion, viewName);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateData>> LoadDataAsync(string dataUid, string templateUid, string templateVersion, string viewName) {
            return base.Channel.LoadDataAsync(dataUid, templateUid, templateVersion, viewName);
        }
        
        public void LoadFormStateCORS(string formStateUid, string templateFormat) {
            base.Channel.LoadFormStateCORS(formStateUid, templateFormat);
        }
        
        public System.Threading.Tasks.Task LoadFormStateCORSAsync(string formStateUid, string templateFormat) {
            return base.Channel.LoadFormStateCORSAsync(formStateUid, templateFormat);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormState(string formStateUid, string templateFormat) {
            return base.Channel.LoadFormState(formStateUid, templateFormat);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormStateAsync(string formStateUid, string templateFormat) {
            return base.Channel.LoadFormStateAsync(formStateUid, templateFormat);
        }
        
        public System.Nullable<System.Guid> SaveFile(string templateUid, string templateVersion, string dataUid, string name, string xmlData) {
            return base.Channel.SaveFile(templateUid, templateVersion, dataUid, name, xmlData);
        }
        
        public System.Threading.Tasks.Task<System.Nullable<System.Guid>> SaveFileAsync(string templateUid, string templateVersion, string dataUid, string name, string xmlData) {
            return base.Channel.SaveFileAsync(templateUid, templateVersion, dataUid, name, xmlData);
        }
        
        public System.Nullable<System.Guid> SaveViewFile(string templateUid, string templateVersion, string viewName, string dataUid, string name, string xmlData) {
            return base.Channel.SaveViewFile(templateUid, templateVersion, viewName, dataUid, name, xmlData);
        }
        
        public System.Threading.Tasks.Task<System.Nullable<System.Guid>> SaveViewFileAsync(string templateUid, string templateVersion, string viewName, string dataUid, string name, string xmlData) {
            return base.Channel.SaveViewFileAsync(templateUid, templateVersion, viewName, dataUid, name, xmlData);
        }
        
        public System.Nullable<System.Guid> SaveState(string stateUid, string stateData) {
            return base.Channel.SaveState(stateUid, stateData);
        }
        
        public System.Threading.Tasks.Task<System.Nullable<System.Guid>> SaveStateAsync(string stateUid, string stateData) {
            return base.Channel.SaveStateAsync(stateUid, stateData);
        }
        
        public string GetFormsExplorerTree(string lastVersionsOnly, string includeTemplates, string includeDeleted, string userName, string password) {
            return base.Channel.GetFormsExplorerTree(lastVersionsOnly, includeTemplates, includeDeleted, userName, password);
        }
        
        public System.Threading.Tasks.Task<string> GetFormsExplorerTreeAsync(string lastVersionsOnly, string includeTemplates, string includeDeleted, string userName, string password) {
            return base.Channel.GetFormsExplorerTreeAsync(lastVersionsOnly, includeTemplates, includeDeleted, userName, password);
        }
        
        public string GetFormsExplorerTreeEx(string lastVersionsOnly, string includeTemplates, string includeDeleted, string baseViewsOnly, string userName, string password) {
            return base.Channel.GetFormsExplorerTreeEx(lastVersionsOnly, includeTemplates, includeDeleted, baseViewsOnly, userName, password);
        }
        
        public System.Threading.Tasks.Task<string> GetFormsExplorerTreeExAsync(string lastVersionsOnly, string includeTemplates, string includeDeleted, string baseViewsOnly, string userName, string password) {
            return base.Channel.GetFormsExplorerTreeExAsync(lastVersionsOnly, includeTemplates, includeDeleted, baseViewsOnly, userName, password);
        }
        
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt> SearchFormsByLabel(string label, string lastVersionsOnly) {
            return base.Channel.SearchFormsByLabel(label, lastVersionsOnly);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt>> SearchFormsByLabelAsync(string label, string lastVersionsOnly) {
            return base.Channel.SearchFormsByLabelAsync(label, lastVersionsOnly);
        }
        
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt> SearchFormsByMetadata(string metaFilter, string lastVersionsOnly) {
            return base.Channel.SearchFormsByMetadata(metaFilter, lastVersionsOnly);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt>> SearchFormsByMetadataAsync(string metaFilter, string lastVersionsOnly) {
            return base.Channel.SearchFormsByMetadataAsync(metaFilter, lastVersionsOnly);
        }
        
        public void DownloadTemporaryDataCORS(string dataUid) {
            base.Channel.DownloadTemporaryDataCORS(dataUid);
        }
        
        public System.Threading.Tasks.Task DownloadTemporaryDataCORSAsync(string dataUid) {
            return base.Channel.DownloadTemporaryDataCORSAsync(dataUid);
        }
        
        public System.IO.Stream DownloadTemporaryData(string dataUid) {
            return base.Channel.DownloadTemporaryData(dataUid);
        }
        
        public System.Threading.Tasks.Task<System.IO.Stream> DownloadTemporaryDataAsync(string dataUid) {
            return base.Channel.DownloadTemporaryDataAsync(dataUid);
        }
        
        public void UploadTemporaryDataCORS(System.IO.Stream data) {
            base.Channel.UploadTemporaryDataCORS(data);
        }
        
        public System.Threading.Tasks.Task UploadTemporaryDataCORSAsync(System.IO.Stream data) {
            return base.Channel.UploadTemporaryDataCORSAsync(data);
        }
        
        public string UploadTemporaryData(System.IO.Stream data) {
            return base.Channel.UploadTemporaryData(data);
        }
        
        public System.Threading.Tasks.Task<string> UploadTemporaryDataAsync(System.IO.Stream data) {
            return base.Channel.UploadTemporaryDataAsync(data);
        }
        
        public string GetVersion() {
            return base.Channel.GetVersion();
        }
        
        public System.Threading.Tasks.Task<string> GetVersionAsync() {
            return base.Channel.GetVersionAsync();
        }
        
        public void GetTemplateViewCulturesCORS(string uid, string version, string viewName) {
            base.Channel.GetTemplateViewCulturesCORS(uid, version, viewName);
        }
        
        public System.Threading.Tasks.Task GetTemplateViewCulturesCORSAsync(string uid, string version, string viewName) {
            return base.Channel.GetTemplateViewCulturesCORSAsync(uid, version, viewName);
        }
        
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateLocalization> GetTemplateViewCultures(string uid, string version, string viewName) {
            return base.Channel.GetTemplateViewCultures(uid, version, viewName);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateLocalization>> GetTemplateViewCulturesAsync(string uid, string version, string viewName) {
            return base.Channel.GetTemplateViewCulturesAsync(uid, version, viewName);
        }
        
        public void LoadFormTemplateViewCORS(string uid, string version, string viewName) {
            base.Channel.LoadFormTemplateViewCORS(uid, version, viewName);
        }
        
        public System.Threading.Tasks.Task LoadFormTemplateViewCORSAsync(string uid, string version, string viewName) {
            return base.Channel.LoadFormTemplateViewCORSAsync(uid, version, viewName);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateView(string uid, string version, string viewName) {
            return base.Channel.LoadFormTemplateView(uid, version, viewName);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateViewAsync(string uid, string version, string viewName) {
            return base.Channel.LoadFormTemplateViewAsync(uid, version, viewName);
        }
        
        public void LoadFormTemplateViewByLabelCORS(string uid, string versionLabel, string viewName) {
            base.Channel.LoadFormTemplateViewByLabelCORS(uid, versionLabel, viewName);
        }
        
        public System.Threading.Tasks.Task LoadFormTemplateViewByLabelCORSAsync(string uid, string versionLabel, string viewName) {
            return base.Channel.LoadFormTemplateViewByLabelCORSAsync(uid, versionLabel, viewName);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateViewByLabel(string uid, string versionLabel, string viewName) {
            return base.Channel.LoadFormTemplateViewByLabel(uid, versionLabel, viewName);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateViewByLabelAsync(string uid, string versionLabel, string viewName) {
            return base.Channel.LoadFormTemplateViewByLabelAsync(uid, versionLabel, viewName);
        }
        
        public void LoadFormTemplateViewByFormatCORS(string uid, string version, string viewName, string templateFormat) {
            base.Channel.LoadFormTemplateViewByFormatCORS(uid, version, viewName, templateFormat);
        }
        
        public System.Threading.Tasks.Task LoadFormTemplateViewByFormatCORSAsync(string uid, string version, string viewName, string templateFormat) {
            return base.Channel.LoadFormTemplateViewByFormatCORSAsync(uid, version, viewName, templateFormat);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateViewByFormat(string uid, string version, string viewName, string templateFormat) {
            return base.Channel.LoadFormTemplateViewByFormat(uid, version, viewName, templateFormat);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateViewByFormatAsync(string uid, string version, string viewName, string templateFormat) {
            return base.Channel.LoadFormTemplateViewByFormatAsync(uid, version, viewName, templateFormat);
        }
        
        public void LoadFormTemplateViewLastVersionCORS(string uid, string viewName) {
            base.Channel.LoadFormTemplateViewLastVersionCORS(uid, viewName);
        }
        
        public System.Threading.Tasks.Task LoadFormTemplateViewLastVersionCORSAsync(string uid, string viewName) {
            return base.Channel.LoadFormTemplateViewLastVersionCORSAsync(uid, viewName);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateViewLastVersion(string uid, string viewName) {
            return base.Channel.LoadFormTemplateViewLastVersion(uid, viewName);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateViewLastVersionAsync(string uid, string viewName) {
            return base.Channel.LoadFormTemplateViewLastVersionAsync(uid, viewName);
        }
        
        public void SearchFormViewsByLabelCORS(string label, string viewName, string lastVersionsOnly) {
            base.Channel.SearchFormViewsByLabelCORS(label, viewName, lastVersionsOnly);
        }
        
        public System.Threading.Tasks.Task SearchFormViewsByLabelCORSAsync(string label, string viewName, string lastVersionsOnly) {
            return base.Channel.SearchFormViewsByLabelCORSAsync(label, viewName, lastVersionsOnly);
        }
        
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt> SearchFormViewsByLabel(string label, string viewName, string lastVersionsOnly) {
            return base.Channel.SearchFormViewsByLabel(label, viewName, lastVersionsOnly);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt>> SearchFormViewsByLabelAsync(string label, string viewName, string lastVersionsOnly) {
            return base.Channel.SearchFormViewsByLabelAsync(label, viewName, lastVersionsOnly);
        }
        
        public void SearchFormViewsByMetadataCORS(string metaFilter, string viewName, string lastVersionsOnly) {
            base.Channel.SearchFormViewsByMetadataCORS(metaFilter, viewName, lastVersionsOnly);
        }
        
        public System.Threading.Tasks.Task SearchFormViewsByMetadataCORSAsync(string metaFilter, string viewName, string lastVersionsOnly) {
            return base.Channel.SearchFormViewsByMetadataCORSAsync(metaFilter, viewName, lastVersionsOnly);
        }
        
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt> SearchFormViewsByMetadata(string metaFilter, string viewName, string lastVersionsOnly) {
            return base.Channel.SearchFormViewsByMetadata(metaFilter, viewName, lastVersionsOnly);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt>> SearchFormViewsByMetadataAsync(string metaFilter, string viewName, string lastVersionsOnly) {
            return base.Channel.SearchFormViewsByMetadataAsync(metaFilter, viewName, lastVersionsOnly);
        }
    }
}

namespace Calrerix.Forms.Silverlight.Render.FSDesignService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Template", Namespace="http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    [System.SerializableAttribute()]
    public class Template : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.TemplateMapping> DataMappingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescriptionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid FolderUidField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LabelField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.TemplateLocalization> LocalizationField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.PageInfo> PagesInfoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.TemplateResource> ResourcesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Calrerix.Forms.Silverlight.Render.FSDesignService.enSignMethods SignMethodsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private short StateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid UidField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> VersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ViewNameField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Data {
            get {
                return this.DataField;
            }
            set {
                if ((object.ReferenceEquals(this.DataField, value) != true)) {
                    this.DataField = value;
                    this.RaisePropertyChanged("Data");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.TemplateMapping> DataMapping {
            get {
                return this.DataMappingField;
            }
            set {
                if ((object.ReferenceEquals(this.DataMappingField, value) != true)) {
                    this.DataMappingField = value;
                    this.RaisePropertyChanged("DataMapping");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.DescriptionField, value) != true)) {
                    this.DescriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid FolderUid {
            get {
                return this.FolderUidField;
            }
            set {
                if ((this.FolderUidField.Equals(value) != true)) {
                    this.FolderUidField = value;
                    this.RaisePropertyChanged("FolderUid");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Label {
            get {
                return this.LabelField;
            }
            set {
                if ((object.ReferenceEquals(this.LabelField, value) != true)) {
                    this.LabelField = value;
                    this.RaisePropertyChanged("Label");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.TemplateLocalization> Localization {
            get {
                return this.LocalizationField;
            }
            set {
                if ((object.ReferenceEquals(this.LocalizationField, value) != true)) {
                    this.LocalizationField = value;
                    this.RaisePropertyChanged("Localization");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.PageInfo> PagesInfo {
            get {
                return this.PagesInfoField;
            }
            set {
                if ((object.ReferenceEquals(this.PagesInfoField, value) != true)) {
                    this.PagesInfoField = value;
                    this.RaisePropertyChanged("PagesInfo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.TemplateResource> Resources {
            get {
                return this.ResourcesField;
            }
            set {
                if ((object.ReferenceEquals(this.ResourcesField, value) != true)) {
                    this.ResourcesField = value;
                    this.RaisePropertyChanged("Resources");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calrerix.Forms.Silverlight.Render.FSDesignService.enSignMethods SignMethods {
            get {
                return this.SignMethodsField;
            }
            set {
                if ((this.SignMethodsField.Equals(value) != true)) {
                    this.SignMethodsField = value;
                    this.RaisePropertyChanged("SignMethods");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public short State {
            get {
                return this.StateField;
            }
            set {
                if ((this.StateField.Equals(value) != true)) {
                    this.StateField = value;
                    this.RaisePropertyChanged("State");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Uid {
            get {
                return this.UidField;
            }
            set {
                if ((this.UidField.Equals(value) != true)) {
                    this.UidField = value;
                    this.RaisePropertyChanged("Uid");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> Version {
            get {
                return this.VersionField;
            }
            set {
                if ((this.VersionField.Equals(value) != true)) {
                    this.VersionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ViewName {
            get {
                return this.ViewNameField;
            }
            set {
                if ((object.ReferenceEquals(this.ViewNameField, value) != true)) {
                    this.ViewNameField = value;
                    this.RaisePropertyChanged("ViewName");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateMapping", Namespace="http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    [System.SerializableAttribute()]
    public class TemplateMapping : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Calrerix.Forms.Silverlight.Render.FSDesignService.MappingTargetSystem TargetSystemField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TemplateIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string XmlMappingDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                if ((this.IdField.Equals(value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calrerix.Forms.Silverlight.Render.FSDesignService.MappingTargetSystem TargetSystem {
            get {
                return this.TargetSystemField;
            }
            set {
                if ((object.ReferenceEquals(this.TargetSystemField, value) != true)) {
                    this.TargetSystemField = value;
                    this.RaisePropertyChanged("TargetSystem");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TemplateId {
            get {
                return this.TemplateIdField;
            }
            set {
                if ((this.TemplateIdField.Equals(value) != true)) {
                    this.TemplateIdField = value;
                    this.RaisePropertyChanged("TemplateId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string XmlMappingData {
            get {
                return this.XmlMappingDataField;
            }
            set {
                if ((object.ReferenceEquals(this.XmlMappingDataField, value) != true)) {
                    this.XmlMappingDataField = value;
                    this.RaisePropertyChanged("XmlMappingData");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateLocalization", Namespace="http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    [System.SerializableAttribute()]
    public class TemplateLocalization : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LanguageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int LanguageIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TemplateIdField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Data {
            get {
                return this.DataField;
            }
            set {
                if ((object.ReferenceEquals(this.DataField, value) != true)) {
                    this.DataField = value;
                    this.RaisePropertyChanged("Data");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                if ((this.IdField.Equals(value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Language {
            get {
                return this.LanguageField;
            }
            set {
                if ((object.ReferenceEquals(this.LanguageField, value) != true)) {
                    this.LanguageField = value;
                    this.RaisePropertyChanged("Language");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LanguageId {
            get {
                return this.LanguageIdField;
            }
            set {
                if ((this.LanguageIdField.Equals(value) != true)) {
                    this.LanguageIdField = value;
                    this.RaisePropertyChanged("LanguageId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TemplateId {
            get {
                return this.TemplateIdField;
            }
            set {
                if ((this.TemplateIdField.Equals(value) != true)) {
                    this.TemplateIdField = value;
                    this.RaisePropertyChanged("TemplateId");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PageInfo", Namespace="http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    [System.SerializableAttribute()]
    public class PageInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double HeightField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double WidthField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Height {
            get {
                return this.HeightField;
            }
            set {
                if ((this.HeightField.Equals(value) != true)) {
                    this.HeightField = value;
                    this.RaisePropertyChanged("Height");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Width {
            get {
                return this.WidthField;
            }
            set {
                if ((this.WidthField.Equals(value) != true)) {
                    this.WidthField = value;
                    this.RaisePropertyChanged("Width");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
