namespace Calrerix.Forms.Silverlight.Render.FSRuntimeService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FSRuntimeService.IRuntimeService")]
    public interface IRuntimeService
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetCultures", ReplyAction="http://tempuri.org/IRuntimeService/GetCulturesResponse")]
        System.Collections.Generic.List<string> GetCultures();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetCultures", ReplyAction="http://tempuri.org/IRuntimeService/GetCulturesResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetCulturesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateCultures", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateCulturesResponse")]
        System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateLocalization> GetTemplateCultures(string uid, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateCultures", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateCulturesResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateLocalization>> GetTemplateCulturesAsync(string uid, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateMetadataCORS", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateMetadataCORSResponse")]
        void GetTemplateMetadataCORS(string uid, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateMetadataCORS", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateMetadataCORSResponse")]
        System.Threading.Tasks.Task GetTemplateMetadataCORSAsync(string uid, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateMetadata", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateMetadataResponse")]
        System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Metadata> GetTemplateMetadata(string uid, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateMetadata", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateMetadataResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Metadata>> GetTemplateMetadataAsync(string uid, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateViewMetadataCORS", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateViewMetadataCORSResponse")]
        void GetTemplateViewMetadataCORS(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateViewMetadataCORS", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateViewMetadataCORSResponse")]
        System.Threading.Tasks.Task GetTemplateViewMetadataCORSAsync(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateViewMetadata", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateViewMetadataResponse")]
        System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Metadata> GetTemplateViewMetadata(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateViewMetadata", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateViewMetadataResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Metadata>> GetTemplateViewMetadataAsync(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplate", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateResponse")]
        Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplate(string uid, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplate", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateAsync(string uid, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateByFormatCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateByFormatCORSResponse")]
        void LoadFormTemplateByFormatCORS(string uid, string version, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateByFormatCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateByFormatCORSResponse")]
        System.Threading.Tasks.Task LoadFormTemplateByFormatCORSAsync(string uid, string version, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateByFormat", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateByFormatResponse")]
        Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateByFormat(string uid, string version, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateByFormat", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateByFormatResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateByFormatAsync(string uid, string version, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateByLabel", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateByLabelResponse")]
        Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateByLabel(string uid, string version, string versionLabel);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateByLabel", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateByLabelResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateByLabelAsync(string uid, string version, string versionLabel);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersion", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersionResponse")]
        Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateLastVersion(string uid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersion", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersionResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateLastVersionAsync(string uid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersionCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersionCORSResponse")]
        void LoadFormTemplateLastVersionCORS(string uid, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersionCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersionCORSResponse")]
        System.Threading.Tasks.Task LoadFormTemplateLastVersionCORSAsync(string uid, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersionByFormat", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersionByFormatResponse")]
        Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateLastVersionByFormat(string uid, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersionByFormat", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateLastVersionByFormatResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateLastVersionByFormatAsync(string uid, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/DeleteData", ReplyAction="http://tempuri.org/IRuntimeService/DeleteDataResponse")]
        void DeleteData(string uid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/DeleteData", ReplyAction="http://tempuri.org/IRuntimeService/DeleteDataResponse")]
        System.Threading.Tasks.Task DeleteDataAsync(string uid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadData", ReplyAction="http://tempuri.org/IRuntimeService/LoadDataResponse")]
        System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateData> LoadData(string dataUid, string templateUid, string templateVersion, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadData", ReplyAction="http://tempuri.org/IRuntimeService/LoadDataResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateData>> LoadDataAsync(string dataUid, string templateUid, string templateVersion, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormStateCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormStateCORSResponse")]
        void LoadFormStateCORS(string formStateUid, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormStateCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormStateCORSResponse")]
        System.Threading.Tasks.Task LoadFormStateCORSAsync(string formStateUid, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormState", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormStateResponse")]
        Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormState(string formStateUid, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormState", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormStateResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormStateAsync(string formStateUid, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SaveFile", ReplyAction="http://tempuri.org/IRuntimeService/SaveFileResponse")]
        System.Nullable<System.Guid> SaveFile(string templateUid, string templateVersion, string dataUid, string name, string xmlData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SaveFile", ReplyAction="http://tempuri.org/IRuntimeService/SaveFileResponse")]
        System.Threading.Tasks.Task<System.Nullable<System.Guid>> SaveFileAsync(string templateUid, string templateVersion, string dataUid, string name, string xmlData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SaveViewFile", ReplyAction="http://tempuri.org/IRuntimeService/SaveViewFileResponse")]
        System.Nullable<System.Guid> SaveViewFile(string templateUid, string templateVersion, string viewName, string dataUid, string name, string xmlData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SaveViewFile", ReplyAction="http://tempuri.org/IRuntimeService/SaveViewFileResponse")]
        System.Threading.Tasks.Task<System.Nullable<System.Guid>> SaveViewFileAsync(string templateUid, string templateVersion, string viewName, string dataUid, string name, string xmlData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SaveState", ReplyAction="http://tempuri.org/IRuntimeService/SaveStateResponse")]
        System.Nullable<System.Guid> SaveState(string stateUid, string stateData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SaveState", ReplyAction="http://tempuri.org/IRuntimeService/SaveStateResponse")]
        System.Threading.Tasks.Task<System.Nullable<System.Guid>> SaveStateAsync(string stateUid, string stateData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetFormsExplorerTree", ReplyAction="http://tempuri.org/IRuntimeService/GetFormsExplorerTreeResponse")]
        string GetFormsExplorerTree(string lastVersionsOnly, string includeTemplates, string includeDeleted, string userName, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetFormsExplorerTree", ReplyAction="http://tempuri.org/IRuntimeService/GetFormsExplorerTreeResponse")]
        System.Threading.Tasks.Task<string> GetFormsExplorerTreeAsync(string lastVersionsOnly, string includeTemplates, string includeDeleted, string userName, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetFormsExplorerTreeEx", ReplyAction="http://tempuri.org/IRuntimeService/GetFormsExplorerTreeExResponse")]
        string GetFormsExplorerTreeEx(string lastVersionsOnly, string includeTemplates, string includeDeleted, string baseViewsOnly, string userName, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetFormsExplorerTreeEx", ReplyAction="http://tempuri.org/IRuntimeService/GetFormsExplorerTreeExResponse")]
        System.Threading.Tasks.Task<string> GetFormsExplorerTreeExAsync(string lastVersionsOnly, string includeTemplates, string includeDeleted, string baseViewsOnly, string userName, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormsByLabel", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormsByLabelResponse")]
        System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt> SearchFormsByLabel(string label, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormsByLabel", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormsByLabelResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt>> SearchFormsByLabelAsync(string label, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormsByMetadata", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormsByMetadataResponse")]
        System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt> SearchFormsByMetadata(string metaFilter, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormsByMetadata", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormsByMetadataResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt>> SearchFormsByMetadataAsync(string metaFilter, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/DownloadTemporaryDataCORS", ReplyAction="http://tempuri.org/IRuntimeService/DownloadTemporaryDataCORSResponse")]
        void DownloadTemporaryDataCORS(string dataUid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/DownloadTemporaryDataCORS", ReplyAction="http://tempuri.org/IRuntimeService/DownloadTemporaryDataCORSResponse")]
        System.Threading.Tasks.Task DownloadTemporaryDataCORSAsync(string dataUid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/DownloadTemporaryData", ReplyAction="http://tempuri.org/IRuntimeService/DownloadTemporaryDataResponse")]
        System.IO.Stream DownloadTemporaryData(string dataUid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/DownloadTemporaryData", ReplyAction="http://tempuri.org/IRuntimeService/DownloadTemporaryDataResponse")]
        System.Threading.Tasks.Task<System.IO.Stream> DownloadTemporaryDataAsync(string dataUid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/UploadTemporaryDataCORS", ReplyAction="http://tempuri.org/IRuntimeService/UploadTemporaryDataCORSResponse")]
        void UploadTemporaryDataCORS(System.IO.Stream data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/UploadTemporaryDataCORS", ReplyAction="http://tempuri.org/IRuntimeService/UploadTemporaryDataCORSResponse")]
        System.Threading.Tasks.Task UploadTemporaryDataCORSAsync(System.IO.Stream data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/UploadTemporaryData", ReplyAction="http://tempuri.org/IRuntimeService/UploadTemporaryDataResponse")]
        string UploadTemporaryData(System.IO.Stream data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/UploadTemporaryData", ReplyAction="http://tempuri.org/IRuntimeService/UploadTemporaryDataResponse")]
        System.Threading.Tasks.Task<string> UploadTemporaryDataAsync(System.IO.Stream data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetVersion", ReplyAction="http://tempuri.org/IRuntimeService/GetVersionResponse")]
        string GetVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetVersion", ReplyAction="http://tempuri.org/IRuntimeService/GetVersionResponse")]
        System.Threading.Tasks.Task<string> GetVersionAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateViewCulturesCORS", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateViewCulturesCORSResponse")]
        void GetTemplateViewCulturesCORS(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateViewCulturesCORS", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateViewCulturesCORSResponse")]
        System.Threading.Tasks.Task GetTemplateViewCulturesCORSAsync(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateViewCultures", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateViewCulturesResponse")]
        System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateLocalization> GetTemplateViewCultures(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/GetTemplateViewCultures", ReplyAction="http://tempuri.org/IRuntimeService/GetTemplateViewCulturesResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateLocalization>> GetTemplateViewCulturesAsync(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewCORSResponse")]
        void LoadFormTemplateViewCORS(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewCORSResponse")]
        System.Threading.Tasks.Task LoadFormTemplateViewCORSAsync(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateView", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewResponse")]
        Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateView(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateView", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateViewAsync(string uid, string version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByLabelCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByLabelCORSResponse")]
        void LoadFormTemplateViewByLabelCORS(string uid, string versionLabel, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByLabelCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByLabelCORSResponse")]
        System.Threading.Tasks.Task LoadFormTemplateViewByLabelCORSAsync(string uid, string versionLabel, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByLabel", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByLabelResponse")]
        Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateViewByLabel(string uid, string versionLabel, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByLabel", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByLabelResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateViewByLabelAsync(string uid, string versionLabel, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByFormatCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByFormatCORSResponse")]
        void LoadFormTemplateViewByFormatCORS(string uid, string version, string viewName, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByFormatCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByFormatCORSResponse")]
        System.Threading.Tasks.Task LoadFormTemplateViewByFormatCORSAsync(string uid, string version, string viewName, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByFormat", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByFormatResponse")]
        Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateViewByFormat(string uid, string version, string viewName, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByFormat", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewByFormatResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateViewByFormatAsync(string uid, string version, string viewName, string templateFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewLastVersionCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewLastVersionCORSResponse")]
        void LoadFormTemplateViewLastVersionCORS(string uid, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewLastVersionCORS", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewLastVersionCORSResponse")]
        System.Threading.Tasks.Task LoadFormTemplateViewLastVersionCORSAsync(string uid, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewLastVersion", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewLastVersionResponse")]
        Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template LoadFormTemplateViewLastVersion(string uid, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/LoadFormTemplateViewLastVersion", ReplyAction="http://tempuri.org/IRuntimeService/LoadFormTemplateViewLastVersionResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSRuntimeService.Template> LoadFormTemplateViewLastVersionAsync(string uid, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormViewsByLabelCORS", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormViewsByLabelCORSResponse")]
        void SearchFormViewsByLabelCORS(string label, string viewName, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormViewsByLabelCORS", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormViewsByLabelCORSResponse")]
        System.Threading.Tasks.Task SearchFormViewsByLabelCORSAsync(string label, string viewName, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormViewsByLabel", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormViewsByLabelResponse")]
        System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt> SearchFormViewsByLabel(string label, string viewName, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormViewsByLabel", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormViewsByLabelResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt>> SearchFormViewsByLabelAsync(string label, string viewName, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormViewsByMetadataCORS", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormViewsByMetadataCORSResponse")]
        void SearchFormViewsByMetadataCORS(string metaFilter, string viewName, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormViewsByMetadataCORS", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormViewsByMetadataCORSResponse")]
        System.Threading.Tasks.Task SearchFormViewsByMetadataCORSAsync(string metaFilter, string viewName, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormViewsByMetadata", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormViewsByMetadataResponse")]
        System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt> SearchFormViewsByMetadata(string metaFilter, string viewName, string lastVersionsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRuntimeService/SearchFormViewsByMetadata", ReplyAction="http://tempuri.org/IRuntimeService/SearchFormViewsByMetadataResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSRuntimeService.TemplateRefExt>> SearchFormViewsByMetadataAsync(string metaFilter, string viewName, string lastVersionsOnly);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="enSignMethods", Namespace="http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    public enum enSignMethods : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XMLDSIG = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XADes_X_L = 2,
    }
}
