namespace Calrerix.Forms.Silverlight.Render.FSDesignService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UploadReferenceState", Namespace="http://schemas.datacontract.org/2004/07/Calrerix.Forms.FormServer")]

    public enum UploadReferenceState : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Completed = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidName = 2,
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FSDesignService.IDesignService")]
    public interface IDesignService {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/TestConnection", ReplyAction="http://tempuri.org/IDesignService/TestConnectionResponse")]
        string TestConnection();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/TestConnection", ReplyAction="http://tempuri.org/IDesignService/TestConnectionResponse")]
        System.Threading.Tasks.Task<string> TestConnectionAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/DeleteFormTemplate", ReplyAction="http://tempuri.org/IDesignService/DeleteFormTemplateResponse")]
        void DeleteFormTemplate(System.Guid uid, System.Nullable<int> version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/DeleteFormTemplate", ReplyAction="http://tempuri.org/IDesignService/DeleteFormTemplateResponse")]
        System.Threading.Tasks.Task DeleteFormTemplateAsync(System.Guid uid, System.Nullable<int> version, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/LoadFormTemplateLastVersion", ReplyAction="http://tempuri.org/IDesignService/LoadFormTemplateLastVersionResponse")]
        Calrerix.Forms.Silverlight.Render.FSDesignService.Template LoadFormTemplateLastVersion(System.Guid uid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/LoadFormTemplateLastVersion", ReplyAction="http://tempuri.org/IDesignService/LoadFormTemplateLastVersionResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> LoadFormTemplateLastVersionAsync(System.Guid uid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/LoadFormTemplate", ReplyAction="http://tempuri.org/IDesignService/LoadFormTemplateResponse")]
        Calrerix.Forms.Silverlight.Render.FSDesignService.Template LoadFormTemplate(System.Guid uid, System.Nullable<int> version, string versionLabel);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/LoadFormTemplate", ReplyAction="http://tempuri.org/IDesignService/LoadFormTemplateResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> LoadFormTemplateAsync(System.Guid uid, System.Nullable<int> version, string versionLabel);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/LoadFormTemplateViewLastVersion", ReplyAction="http://tempuri.org/IDesignService/LoadFormTemplateViewLastVersionResponse")]
        Calrerix.Forms.Silverlight.Render.FSDesignService.Template LoadFormTemplateViewLastVersion(System.Guid uid, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/LoadFormTemplateViewLastVersion", ReplyAction="http://tempuri.org/IDesignService/LoadFormTemplateViewLastVersionResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> LoadFormTemplateViewLastVersionAsync(System.Guid uid, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/LoadFormTemplateView", ReplyAction="http://tempuri.org/IDesignService/LoadFormTemplateViewResponse")]
        Calrerix.Forms.Silverlight.Render.FSDesignService.Template LoadFormTemplateView(System.Guid uid, System.Nullable<int> version, string versionLabel, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/LoadFormTemplateView", ReplyAction="http://tempuri.org/IDesignService/LoadFormTemplateViewResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> LoadFormTemplateViewAsync(System.Guid uid, System.Nullable<int> version, string versionLabel, string viewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/SaveFormTemplate", ReplyAction="http://tempuri.org/IDesignService/SaveFormTemplateResponse")]
        Calrerix.Forms.Silverlight.Render.FSDesignService.Template SaveFormTemplate(Calrerix.Forms.Silverlight.Render.FSDesignService.Template template);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/SaveFormTemplate", ReplyAction="http://tempuri.org/IDesignService/SaveFormTemplateResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> SaveFormTemplateAsync(Calrerix.Forms.Silverlight.Render.FSDesignService.Template template);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/PublishFormTemplate", ReplyAction="http://tempuri.org/IDesignService/PublishFormTemplateResponse")]
        Calrerix.Forms.Silverlight.Render.FSDesignService.Template PublishFormTemplate(Calrerix.Forms.Silverlight.Render.FSDesignService.Template template);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/PublishFormTemplate", ReplyAction="http://tempuri.org/IDesignService/PublishFormTemplateResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> PublishFormTemplateAsync(Calrerix.Forms.Silverlight.Render.FSDesignService.Template template);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/CreateFolder", ReplyAction="http://tempuri.org/IDesignService/CreateFolderResponse")]
        System.Guid CreateFolder(System.Nullable<System.Guid> parentUid, string name, string description, bool isSystem, string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/CreateFolder", ReplyAction="http://tempuri.org/IDesignService/CreateFolderResponse")]
        System.Threading.Tasks.Task<System.Guid> CreateFolderAsync(System.Nullable<System.Guid> parentUid, string name, string description, bool isSystem, string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/DeleteFolder", ReplyAction="http://tempuri.org/IDesignService/DeleteFolderResponse")]
        void DeleteFolder(System.Guid uid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/DeleteFolder", ReplyAction="http://tempuri.org/IDesignService/DeleteFolderResponse")]
        System.Threading.Tasks.Task DeleteFolderAsync(System.Guid uid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/DeleteMappingTargetSystem", ReplyAction="http://tempuri.org/IDesignService/DeleteMappingTargetSystemResponse")]
        void DeleteMappingTargetSystem(System.Guid uid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/DeleteMappingTargetSystem", ReplyAction="http://tempuri.org/IDesignService/DeleteMappingTargetSystemResponse")]
        System.Threading.Tasks.Task DeleteMappingTargetSystemAsync(System.Guid uid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/GetMappingTargetSystems", ReplyAction="http://tempuri.org/IDesignService/GetMappingTargetSystemsResponse")]
        System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.MappingTargetSystem> GetMappingTargetSystems();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/GetMappingTargetSystems", ReplyAction="http://tempuri.org/IDesignService/GetMappingTargetSystemsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.MappingTargetSystem>> GetMappingTargetSystemsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/UploadLibrary", ReplyAction="http://tempuri.org/IDesignService/UploadLibraryResponse")]
        Calrerix.Forms.Silverlight.Render.FSDesignService.UploadReferenceResult UploadLibrary(string fileName, byte[] data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/UploadLibrary", ReplyAction="http://tempuri.org/IDesignService/UploadLibraryResponse")]
        System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.UploadReferenceResult> UploadLibraryAsync(string fileName, byte[] data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/GetRuntimeLibraryNames", ReplyAction="http://tempuri.org/IDesignService/GetRuntimeLibraryNamesResponse")]
        System.Collections.Generic.List<string> GetRuntimeLibraryNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/GetRuntimeLibraryNames", ReplyAction="http://tempuri.org/IDesignService/GetRuntimeLibraryNamesResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetRuntimeLibraryNamesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/GetRuntimeLibraryRaw", ReplyAction="http://tempuri.org/IDesignService/GetRuntimeLibraryRawResponse")]
        System.IO.Stream GetRuntimeLibraryRaw(string libraryName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesignService/GetRuntimeLibraryRaw", ReplyAction="http://tempuri.org/IDesignService/GetRuntimeLibraryRawResponse")]
        System.Threading.Tasks.Task<System.IO.Stream> GetRuntimeLibraryRawAsync(string libraryName);
    }
}
