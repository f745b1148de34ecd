using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using System.IO;
using System.Globalization;

using Calrerix.Forms.Render.FormServer.Data;
using Calrerix.Forms.Render.FormServer.Services.REST.Models;


namespace Calrerix.Forms.Render.FormServer.Services
{
    internal class DesignServiceRest : RESTClientBase, IFSDesignService
    {

        public DesignServiceRest(string baseUrl, string resourceGroupID = null) : base(baseUrl?.TrimEnd('/')  + "/design/api/", resourceGroupID)
        {
        }


        public bool ProvidesTemplatesTree => true;

        /// <summary>
        /// Create a new folder, under given parent UID (null root level)
        /// </summary>
        /// <param name="parentUid">Parent folder uid, null if root level</param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="isSystem"></param>
        /// <returns>Folder UID</returns>
        public async Task<Guid> CreateFolderAsync(Guid? parentUid, string name, string description, bool isSystem, CancellationToken cancellationToken = default)
        {
            var r = await this.PostAsync("CreateFolder", bodyArg: ToJsonContent(new CreateFolderRequest { Description = description, IsSystem = isSystem, ParentUid = parentUid, Name = name}), ct : cancellationToken);
            if (!Guid.TryParse(r,out Guid result))
            {
                throw new Exception("Server returned unrecognized response!");
            }
            return result;
        }

        /// <summary>
        /// Deletes the folder
        /// </summary>
        /// <param name="uid"></param>
        public async Task DeleteFolderAsync(Guid uid, CancellationToken cancellationToken = default)
        {
            object[] args = { uid };
            await this.DeleteAsync("DeleteFolder", args, ct :cancellationToken);
        }

        /// <summary>
        /// Delete given version & view of the form template
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="version"></param>
        /// <param name="viewName"></param>
        public async Task DeleteFormTemplateAsync(Guid uid, int? version, string viewName, CancellationToken cancellationToken = default)
        {
            object[] args = { uid };
             var args2 = new QueryParam[]{ new QueryParam("version", version) ,  new QueryParam("viewName", viewName) };

            await this.DeleteAsync("DeleteFormTemplate", args, args2, ct: cancellationToken);
        }

        /// <summary>
        /// Get list of supported cultures
        /// </summary>
        public async Task<CultureInfo[]> GetCulturesAsync(CancellationToken cancellationToken = default)
        {
            var data = await this.GetJsonAsync<LanguageStructure[]>("GetCultures", ct: cancellationToken);
            if (data != null)
            {
                var result = new List<CultureInfo>(data.Length);
                foreach (var item in data)
                {
                    try
                    {
                        result.Add(new CultureInfo(item.Culture));
                    }
                    catch
                    {
                    }
                }
                return result.ToArray();
            }
            else
            {
                return new CultureInfo[] { };
            }
        }

        public async Task<Data.MappingTargetSystem[]> GetMappingTargetSystemsAsync(CancellationToken cancellationToken = default)
        {
            await Task.Yield();
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get list of available runtime libraries 
        /// </summary>
        /// <returns></returns>
        public async Task<string[]> GetRuntimeLibraryNamesAsync(CancellationToken cancellationToken = default)
        {
            var data = await this.GetAsync("GetRuntimeLibraryNames", ct:cancellationToken);                
            return FromJson<string[]>(data);
        }

        /// <summary>        
        /// Download runtime library
        /// </summary>
        /// <param name="libraryName"></param>
        /// <returns></returns>
        public async Task<Stream> DownloadRuntimeLibraryAsync(string libraryName, CancellationToken cancellationToken = default)
        {
            return await this.GetStreamAsync("DownloadRuntimeLibrary", pathArgs : new object[] { libraryName}, ct:cancellationToken);            
        }



        /// <summary>
        /// Get templates tree with filtering options
        /// </summary>
        /// <param name="lastVersionsOnly">Lst versions only</param>
        /// <param name="includeTemplates">Include templates in the tree</param>
        /// <param name="includeDeleted">Include deleted templates</param>
        /// <param name="baseViewsOnly">Only return the main (Base) view name</param>
        /// <returns></returns>
        public async Task<string> GetTemplatesTreeXmlAsync(bool lastVersionsOnly, bool includeTemplates, bool includeDeleted, bool baseViewsOnly, CancellationToken cancellationToken = default)
        {
            object[] args = { lastVersionsOnly, includeTemplates, includeDeleted, baseViewsOnly };            
            return await this.GetAsync("GetTemplatesTreeXml", pathArgs:args, ct:cancellationToken);
        }


        /// <summary>
        /// Load template (specified version and view - default if not set)
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="version"></param>
        /// <param name="viewName"></param>        
        public async Task<Template> LoadFormTemplateViewAsync(Guid uid, int? version, string versionLabel, string viewName, CancellationToken cancellationToken = default)
        {
            object[] args = { uid };
            var args2 = new QueryParam[]{ new QueryParam("version", version), new QueryParam("versionLabel", versionLabel) , new QueryParam("viewName", viewName) };
            return Template.FromRest(await this.GetJsonAsync<TemplateStructure>("LoadFormTemplateView", pathArgs:args, queryArgs:args2, ct: cancellationToken));
        }

        public async Task<Template> LoadFormTemplateViewLastVersionAsync(Guid uid, string versionLabel, string viewName, CancellationToken cancellationToken = default)
        {
            object[] args = { uid };
            var args2 = new QueryParam[] { new QueryParam("label", versionLabel), new QueryParam("viewName", viewName) };
            return Template.FromRest(await this.GetJsonAsync<TemplateStructure>("LoadFormTemplateViewLastVersion", pathArgs: args, queryArgs: args2, ct: cancellationToken));
        }

        /// <summary>
        /// Publishes new (or updates) version of the existing template.
        /// </summary>
        /// <param name="template"></param>
        public async Task<Template> PublishFormTemplateAsync(  Template template,CancellationToken cancellationToken = default)
        {
            var data = template.ToRest();
            var content = this.ToJsonContent(data);
            return Template.FromRest( await this.PostJsonAsync<TemplateStructure>("PublishFormTemplate", content:content, ct:cancellationToken));
        }

        /// <summary>
        /// Save a (updated or new) template
        /// </summary>
        /// <param name="template"></param>

        public async Task<Template> SaveFormTemplateAsync(Template template, CancellationToken cancellationToken = default)
        {
            var data = template.ToRest();
            var content = this.ToJsonContent(data);
            return Template.FromRest(await this.PostJsonAsync<TemplateStructure>("SaveFormTemplate", content: content, ct:cancellationToken));
        }

        /// <summary>
        /// Test connection
        /// </summary>
        /// <returns></returns>
        public async Task<string> TestConnectionAsync(CancellationToken cancellationToken = default)
        {
            return await this.GetAsync("TestConnection", ct:cancellationToken);
        }

        /// <summary>
        /// Upload a runtime libary
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<UploadReferenceResult> UploadRuntimeLibraryAsync(string fileName, Stream data, CancellationToken cancellationToken = default)
        {
            object[] args = { fileName };
            var cc = ToStreamContent(data);
            return await this.PostJsonAsync<UploadReferenceResult>("UploadLibrary", pathArgs : args, content : cc, ct:cancellationToken);
        }

        /// <summary>
        /// Returns resource groups the connected user has access to
        /// </summary>
        /// <returns></returns>
        public async Task<UserResourceGroup[]> GetUserResourceGroupsAsync(CancellationToken cancellationToken)
        {
            return await this.GetJsonAsync<UserResourceGroup[]>("GetUserResourceGroups", ct: cancellationToken);            
        }

        public System.ServiceModel.Security.UserNamePasswordClientCredential GetCreds()
        {
            throw new NotSupportedException();
        }
    }
}
