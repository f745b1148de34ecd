using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using Calrerix.Forms.Render.FormServer.Data;
using Calrerix.Forms.Render.FormServer.Services;
using Calrerix.Forms.Render.FormServer.Services.RESTful;
using Calrerix.Studio.Core.Configuration;

namespace Calrerix.Forms.Render.FormServer
{
    /// <summary>
    /// Creates the Form Server clients of the designer.
    /// The clients are the REST ones of the central Form Server: the legacy WCF services have no design
    /// or compiler client that implements IFSDesignService / IFSCompilerService, so whatever
    /// FormServerServiceType says, the REST client is the one handed out.
    /// Settings are read from the studio configuration with the same keys the designer options use.
    /// </summary>
    public static class FormServerServices
    {
        // configuration keys (the designer options edit them)
        private const string KEY_SERVER_URL = "FormsServerCentral";
        private const string KEY_RESOURCE_GROUP = "FormServerResourceGroup";

        private static string ServerUrl
        {
            get { return StudioConfig.GetString(KEY_SERVER_URL); }
        }

        private static string ResourceGroupID
        {
            get { return StudioConfig.GetProtectedString(KEY_RESOURCE_GROUP); }
        }

        /// <summary>
        /// Creates the authentication client; a null URL means the configured Form Server.
        /// </summary>
        internal static AuthServiceRest CreateAuthService(string formServerBaseUrl)
        {
            return new AuthServiceRest(formServerBaseUrl ?? ServerUrl);
        }

        /// <summary>
        /// Creates the design service client (templates, folders, runtime libraries, cultures).
        /// </summary>
        public static IFSDesignService CreateDesignService()
        {
            return new DesignServiceRest(ServerUrl, ResourceGroupID);
        }

        /// <summary>
        /// Creates the design service client of a given Form Server (the designer options test a
        /// server before its settings are saved).
        /// </summary>
        public static IFSDesignService CreateDesignService(string serverUrl, string resourceGroupID)
        {
            return new DesignServiceRest(serverUrl, resourceGroupID);
        }

        /// <summary>
        /// Creates the client the publish window and the forms explorer share.
        /// </summary>
        public static FormServerClient CreateFormServerClient()
        {
            return new FormServerClient(CreateDesignService());
        }

        /// <summary>
        /// Compiles the sources on the Form Server and returns the errors and warnings it reports.
        /// </summary>
        public static async Task<IEnumerable<CompileErrorInfo>> CompileCodeAsync(SourceCodeInfo[] sourceCodes, string[] conditionalCompileSymbols, string targetFramework, CancellationToken cancelToken)
        {
            using (var compiler = new CompilerServiceRest(ServerUrl, ResourceGroupID))
            {
                var result = await compiler.CompileAsync(sourceCodes, conditionalCompileSymbols, targetFramework, cancelToken);
                return result?.Errors;
            }
        }

        /// <summary>
        /// Returns the cultures the Form Server supports.
        /// </summary>
        public static async Task<CultureInfo[]> GetCulturesAsync()
        {
            using (var designService = CreateDesignService())
            {
                return await designService.GetCulturesAsync();
            }
        }
    }
}
