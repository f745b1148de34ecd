/*
 * Asynchronous contract for the form designer's server work: folders, saving, publishing, loading
 * and deleting form template versions and views, runtime library upload and download, cultures,
 * mapping target systems, user resource groups and a connection test. Each operation takes an
 * optional cancellation token, and the interface is disposable, so whoever holds an instance is
 * responsible for releasing it. Templates are addressed by Guid plus an optional version number,
 * version label and view name.
 */
using Calrerix.Forms.Render.FormServer.Data;
using System;
using System.Globalization;
using System.IO;
using System.ServiceModel.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Calrerix.Forms.Render.FormServer
{
    public interface IFSDesignService : IDisposable
    {
        bool ProvidesTemplatesTree { get; }
        UserNamePasswordClientCredential GetCreds();
        Task DeleteFolderAsync(Guid uid, CancellationToken cancellationToken = default);
        Task DeleteFormTemplateAsync(Guid uid, int? version, string viewName, CancellationToken cancellationToken = default);
        /// <summary>
        /// A null parentUid is allowed; unlike the generated IDesignService.CreateFolder, no key
        /// argument is passed.
        /// </summary>
        Task<Guid> CreateFolderAsync(Guid? parentUid, string name, string description, bool isSystem, CancellationToken cancellationToken = default);
        Task<CultureInfo[]> GetCulturesAsync(CancellationToken cancellationToken = default);
        Task<Template> LoadFormTemplateViewAsync(Guid uid, int? version, string versionLabel, string viewName, CancellationToken cancellationToken = default);
        Task<Template> LoadFormTemplateViewLastVersionAsync(Guid uid, string versionLabel, string viewName, CancellationToken cancellationToken = default);
        Task<Template> PublishFormTemplateAsync(Template template, CancellationToken cancellationToken = default);
        Task<Template> SaveFormTemplateAsync(Template template, CancellationToken cancellationToken = default);
        Task<MappingTargetSystem[]> GetMappingTargetSystemsAsync(CancellationToken cancellationToken = default);
        Task<string[]> GetRuntimeLibraryNamesAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Library bytes travel as Stream both ways here, while the generated IDesignService
        /// uploads them as byte[].
        /// </summary>
        Task<Stream> DownloadRuntimeLibraryAsync(string libraryName, CancellationToken cancellationToken = default);
        Task<UploadReferenceResult> UploadRuntimeLibraryAsync(string fileName, Stream data, CancellationToken cancellationToken = default);
        /// <summary>
        /// The four flags match those of IFSRuntimeService.GetFormsExplorerTreeExAsync, which also
        /// takes an explicit user name and password.
        /// </summary>
        Task<string> GetTemplatesTreeXmlAsync(bool lastVersionsOnly, bool includeTemplates, bool includeDeleted, bool baseViewsOnly, CancellationToken cancellationToken = default);
        Task<UserResourceGroup[]> GetUserResourceGroupsAsync(CancellationToken cancellationToken = default);
        Task<string> TestConnectionAsync(CancellationToken cancellationToken = default);
    }
}
