/*
 * Client of the legacy design service (IDesignService), in the style of the runtime service client
 * beside it. The two template loads also report their end through the LoadFormTemplateCompleted and
 * LoadFormTemplateLastVersionCompleted events, posted to the context of the caller that started them
 * (DataExchange listens to them).
 */
namespace Calrerix.Forms.Silverlight.Render.FSDesignService {
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    
    
    /// <summary>
    /// Typed client of IDesignService built on ClientBase. Every operation forwards in one line to
    /// Channel, the proxy ClientBase opens for the configured endpoint, in a blocking form and a
    /// Task form. Only LoadFormTemplateAsync and LoadFormTemplateLastVersionAsync add anything:
    /// they pass their task through PostCompleted so that a completion event follows. The view
    /// loads and the synchronous loads raise no event.
    /// </summary>
    public class DesignServiceClient : System.ServiceModel.ClientBase<Calrerix.Forms.Silverlight.Render.FSDesignService.IDesignService>, Calrerix.Forms.Silverlight.Render.FSDesignService.IDesignService {
        
        /// <summary>
        /// endpointConfigurationName picks an endpoint element of system.serviceModel/client for
        /// the binding and behaviours, and remoteAddress replaces the address written there.
        /// </summary>
        public DesignServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Raised once for each LoadFormTemplateAsync call after its task ends, whether it
        /// succeeded, faulted or was cancelled. userState is always null, so a handler can't tell
        /// concurrent loads apart.
        /// </summary>
        public event System.EventHandler<Calrerix.Forms.Silverlight.Render.FSDesignService.LoadFormTemplateCompletedEventArgs> LoadFormTemplateCompleted;
        
        /// <summary>
        /// The LoadFormTemplateLastVersionAsync counterpart of LoadFormTemplateCompleted, with the
        /// same timing and a null userState.
        /// </summary>
        public event System.EventHandler<Calrerix.Forms.Silverlight.Render.FSDesignService.LoadFormTemplateLastVersionCompletedEventArgs> LoadFormTemplateLastVersionCompleted;
        
        /// <summary>
        /// The blocking forms hold the calling thread until the reply arrives, so on a UI thread
        /// they freeze the window for the whole call.
        /// </summary>
        public string TestConnection() {
            return base.Channel.TestConnection();
        }
        
        public System.Threading.Tasks.Task<string> TestConnectionAsync() {
            return base.Channel.TestConnectionAsync();
        }
        
        /// <summary>
        /// version and viewName are passed through unchanged, so a null version reaches the service
        /// as null.
        /// </summary>
        public void DeleteFormTemplate(System.Guid uid, System.Nullable<int> version, string viewName) {
            base.Channel.DeleteFormTemplate(uid, version, viewName);
        }
        
        public System.Threading.Tasks.Task DeleteFormTemplateAsync(System.Guid uid, System.Nullable<int> version, string viewName) {
            return base.Channel.DeleteFormTemplateAsync(uid, version, viewName);
        }
        
        /// <summary>
        /// Unlike the Async form, this returns the template directly and never raises
        /// LoadFormTemplateLastVersionCompleted.
        /// </summary>
        public Calrerix.Forms.Silverlight.Render.FSDesignService.Template LoadFormTemplateLastVersion(System.Guid uid) {
            return base.Channel.LoadFormTemplateLastVersion(uid);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> LoadFormTemplateLastVersionAsync(System.Guid uid) {
            // The task handed back is the channel's own task, not the continuation that raises the
            // event. An awaiting caller may therefore resume before or after the handlers run, and
            // a fault reaches both the awaiter and the event.
            return this.PostCompleted(base.Channel.LoadFormTemplateLastVersionAsync(uid), (result, error, cancelled) => {
                this.LoadFormTemplateLastVersionCompleted?.Invoke(this, new Calrerix.Forms.Silverlight.Render.FSDesignService.LoadFormTemplateLastVersionCompletedEventArgs(result, error, cancelled, null));
            });
        }
        
        public Calrerix.Forms.Silverlight.Render.FSDesignService.Template LoadFormTemplate(System.Guid uid, System.Nullable<int> version, string versionLabel) {
            return base.Channel.LoadFormTemplate(uid, version, versionLabel);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> LoadFormTemplateAsync(System.Guid uid, System.Nullable<int> version, string versionLabel) {
            // Same pattern as LoadFormTemplateLastVersionAsync; version and versionLabel go to the
            // service unchanged, null included.
            return this.PostCompleted(base.Channel.LoadFormTemplateAsync(uid, version, versionLabel), (result, error, cancelled) => {
                this.LoadFormTemplateCompleted?.Invoke(this, new Calrerix.Forms.Silverlight.Render.FSDesignService.LoadFormTemplateCompletedEventArgs(result, error, cancelled, null));
            });
        }
        
        public Calrerix.Forms.Silverlight.Render.FSDesignService.Template LoadFormTemplateViewLastVersion(System.Guid uid, string viewName) {
            return base.Channel.LoadFormTemplateViewLastVersion(uid, viewName);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> LoadFormTemplateViewLastVersionAsync(System.Guid uid, string viewName) {
            // View loads go straight to the channel, so no event is raised for them.
            return base.Channel.LoadFormTemplateViewLastVersionAsync(uid, viewName);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSDesignService.Template LoadFormTemplateView(System.Guid uid, System.Nullable<int> version, string versionLabel, string viewName) {
            return base.Channel.LoadFormTemplateView(uid, version, versionLabel, viewName);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> LoadFormTemplateViewAsync(System.Guid uid, System.Nullable<int> version, string versionLabel, string viewName) {
            return base.Channel.LoadFormTemplateViewAsync(uid, version, versionLabel, viewName);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSDesignService.Template SaveFormTemplate(Calrerix.Forms.Silverlight.Render.FSDesignService.Template template) {
            return base.Channel.SaveFormTemplate(template);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> SaveFormTemplateAsync(Calrerix.Forms.Silverlight.Render.FSDesignService.Template template) {
            return base.Channel.SaveFormTemplateAsync(template);
        }
        
        public Calrerix.Forms.Silverlight.Render.FSDesignService.Template PublishFormTemplate(Calrerix.Forms.Silverlight.Render.FSDesignService.Template template) {
            return base.Channel.PublishFormTemplate(template);
        }
        
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> PublishFormTemplateAsync(Calrerix.Forms.Silverlight.Render.FSDesignService.Template template) {
            return base.Channel.PublishFormTemplateAsync(template);
        }
        
        public System.Guid CreateFolder(System.Nullable<System.Guid> parentUid, string name, string description, bool isSystem, string key) {
            return base.Channel.CreateFolder(parentUid, name, description, isSystem, key);
        }
        
        public System.Threading.Tasks.Task<System.Guid> CreateFolderAsync(System.Nullable<System.Guid> parentUid, string name, string description, bool isSystem, string key) {
            return base.Channel.CreateFolderAsync(parentUid, name, description, isSystem, key);
        }
        
        public void DeleteFolder(System.Guid uid) {
            base.Channel.DeleteFolder(uid);
        }
        
        public System.Threading.Tasks.Task DeleteFolderAsync(System.Guid uid) {
            return base.Channel.DeleteFolderAsync(uid);
        }
        
        public void DeleteMappingTargetSystem(System.Guid uid) {
            base.Channel.DeleteMappingTargetSystem(uid);
        }
        
        public System.Threading.Tasks.Task DeleteMappingTargetSystemAsync(System.Guid uid) {
            return base.Channel.DeleteMappingTargetSystemAsync(uid);
        }
        
        public System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.MappingTargetSystem> GetMappingTargetSystems() {
            return base.Channel.GetMappingTargetSystems();
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Calrerix.Forms.Silverlight.Render.FSDesignService.MappingTargetSystem>> GetMappingTargetSystemsAsync() {
            return base.Channel.GetMappingTargetSystemsAsync();
        }
        
        public Calrerix.Forms.Silverlight.Render.FSDesignService.UploadReferenceResult UploadLibrary(string fileName, byte[] data) {
            return base.Channel.UploadLibrary(fileName, data);
        }
        
        /// <summary>
        /// The whole library travels as one byte array in the request; the returned
        /// UploadReferenceResult carries State, ErrorMsg and AllowedChars for the caller to
        /// inspect.
        /// </summary>
        public System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.UploadReferenceResult> UploadLibraryAsync(string fileName, byte[] data) {
            return base.Channel.UploadLibraryAsync(fileName, data);
        }
        
        public System.Collections.Generic.List<string> GetRuntimeLibraryNames() {
            return base.Channel.GetRuntimeLibraryNames();
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetRuntimeLibraryNamesAsync() {
            return base.Channel.GetRuntimeLibraryNamesAsync();
        }
        
        public System.IO.Stream GetRuntimeLibraryRaw(string libraryName) {
            return base.Channel.GetRuntimeLibraryRaw(libraryName);
        }
        
        public System.Threading.Tasks.Task<System.IO.Stream> GetRuntimeLibraryRawAsync(string libraryName) {
            return base.Channel.GetRuntimeLibraryRawAsync(libraryName);
        }
        
        /// <summary>
        /// Ties a channel task to a completion event. The AsyncOperation created here records the
        /// SynchronizationContext of the thread that started the load, or a default one that posts
        /// to the thread pool when there is none. raise later runs on that context rather than on
        /// the thread that finished the call.
        /// </summary>
        private System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> PostCompleted(System.Threading.Tasks.Task<Calrerix.Forms.Silverlight.Render.FSDesignService.Template> task, System.Action<Calrerix.Forms.Silverlight.Render.FSDesignService.Template, System.Exception, bool> raise) {
            AsyncOperation operation = AsyncOperationManager.CreateOperation(null);
            // The continuation runs on the thread pool and posts raise to the recorded context.
            // PostOperationCompleted also ends the operation, which may happen only once, and the
            // continuation runs once. The result is read only on RanToCompletion, because t.Result
            // on a faulted task would throw, and the AggregateException is unwrapped to its first
            // inner exception. Example: a FaultException from the service gives (null, that
            // FaultException, false), and a cancelled task gives (null, null, true).
            task.ContinueWith(t => operation.PostOperationCompleted(state => raise(
                    t.Status == TaskStatus.RanToCompletion ? t.Result : null,
                    t.Exception?.InnerException,
                    t.IsCanceled), null),
                TaskScheduler.Default);
            // Returning the original task keeps its exceptions observable by the caller; the
            // continuation's own task is discarded.
            return task;
        }
    }
}
