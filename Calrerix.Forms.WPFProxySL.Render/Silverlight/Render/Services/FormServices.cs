using Calrerix.Studio.Core.Configuration;

namespace Calrerix.Forms.Silverlight.Render.Services
{
    /// <summary>
    /// Creates the connection to the legacy (WCF) Form Server services.
    /// The endpoints are looked up by name in the application configuration (system.serviceModel/client);
    /// the addresses and the credentials come from the studio configuration.
    /// </summary>
    public static class FormServices
    {
        // endpoint configuration names of the two services
        private const string RUNTIME_ENDPOINT = "BasicHttpBinding_IRuntimeService";
        private const string DESIGN_ENDPOINT = "BasicHttpBinding_IDesignService";

        // service addresses under the Form Server URL
        private const string RUNTIME_SERVICE = "RuntimeService.svc";
        private const string DESIGN_SERVICE = "DesignService.svc";

        public static DataExchange CreateDataExchange()
        {
            // the designer options store the URL with a trailing '/'
            var serverUrl = StudioConfig.GetString("FormsServer")?.TrimEnd('/') + "/";

            return new DataExchange(
                RUNTIME_ENDPOINT, serverUrl + RUNTIME_SERVICE,
                DESIGN_ENDPOINT, serverUrl + DESIGN_SERVICE,
                StudioConfig.GetString("FormServerLogin"), StudioConfig.GetProtectedString("FormServerPassword"));
        }
    }
}
