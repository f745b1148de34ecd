/*
 * Wraps a runtime service client and a design service client behind one object that holds a single
 * set of user credentials. Both constructors store the binding names and endpoint URLs, then call
 * Init, which builds both clients, copies the credentials onto the design client and subscribes to
 * its two template-load completion events. Those two events are funnelled into the one
 * FormTemplateCompleted event. The explorer-tree methods forward to the runtime client, passing
 * the flags as strings and the credentials as explicit arguments.
 */
using System;
using Calrerix.Forms.Silverlight.Render.FSDesignService;
using Calrerix.Forms.Silverlight.Render.FSRuntimeService;
using Template = Calrerix.Forms.Silverlight.Render.FSDesignService.Template;


namespace Calrerix.Forms.Silverlight.Render
{
    public class DataExchange
    {
        public class UserNamePasswordCredentials
        {
            public string UserName { get; set; }
            public string Password { get; set; }
        }

        /// <summary>
        /// The template argument is null when the load failed or was cancelled.
        /// </summary>
        public delegate void FormTemplateCompletedEventHandler(object sender, Template template);

        public event FormTemplateCompletedEventHandler FormTemplateCompleted;

        string _bindingRuntimeName;
        string _wcfRuntimeUrl;

        string _bindingDesignName;
        string _wcfDesignUrl;

        UserNamePasswordCredentials _creds;

        RuntimeServiceClient _rsc;

        public RuntimeServiceClient RuntimeService
        {
            get { return _rsc; }
        }

        DesignServiceClient _dsc;

        public DesignServiceClient DesignService
        {
            get { return _dsc; }
        }

        public UserNamePasswordCredentials Credentials
        {
            get { return _creds; }
        }

        public DataExchange(
            string bindingRuntimeName, string wcfRuntimeUrl,
            string bindingDesignName, string wcfDesignUrl
        )
        {
            _bindingRuntimeName = bindingRuntimeName;
            _wcfRuntimeUrl = wcfRuntimeUrl;

            _bindingDesignName = bindingDesignName;
            _wcfDesignUrl = wcfDesignUrl;

            // Name and password stay null here, so Init copies nulls onto the design client and
            // the explorer-tree calls send nulls.
            _creds = new UserNamePasswordCredentials();
            Init();
        }

        public DataExchange (
            string bindingRuntimeName, string wcfRuntimeUrl,
            string bindingDesignName, string wcfDesignUrl,
            string designUserName, string designPassword
        )
        {
            _bindingRuntimeName = bindingRuntimeName;
            _wcfRuntimeUrl = wcfRuntimeUrl;

            _bindingDesignName = bindingDesignName;
            _wcfDesignUrl = wcfDesignUrl;

            // Credentials must be filled in before Init, because Init reads _creds once to set up
            // the design client.
            _creds = new UserNamePasswordCredentials() {UserName = designUserName, Password = designPassword};
            Init();
        }

        public System.Threading.Tasks.Task<string> GetFormsExplorerTreeAsync(
            bool lastVersionsOnly,
            bool includeTemplates,
            bool includeDeleted,
            object userState)
        {
            // Convert.ToString turns each flag into "True" or "False". userState is not forwarded.
            // The credentials are read at call time, so later edits through the Credentials
            // property reach these calls.
            return RuntimeService.GetFormsExplorerTreeAsync(
                Convert.ToString(lastVersionsOnly), Convert.ToString(includeTemplates), Convert.ToString(includeDeleted),
                _creds.UserName, _creds.Password);
        }

        public System.Threading.Tasks.Task<string> GetFormsExplorerTreeExAsync(
            bool lastVersionsOnly,
            bool includeTemplates,
            bool includeDeleted,
            bool baseViewsOnly,
            object userState)
        {
            return RuntimeService.GetFormsExplorerTreeExAsync(
                Convert.ToString(lastVersionsOnly), Convert.ToString(includeTemplates), Convert.ToString(includeDeleted), Convert.ToString(baseViewsOnly),
                _creds.UserName, _creds.Password);
        }

        /// <summary>
        /// Runs once per instance, after all fields are set. Credentials edited later through the
        /// Credentials property do not reach the design client, since they are copied only here.
        /// </summary>
        void Init()
        {
            _rsc = new RuntimeServiceClient(_bindingRuntimeName, _wcfRuntimeUrl);
            
            _dsc = new DesignServiceClient(_bindingDesignName, _wcfDesignUrl);
            
            // The same name and password go into the Windows, user-name and digest slots, so the
            // binding finds them whichever kind it uses.
            _dsc.ClientCredentials.Windows.ClientCredential.UserName = _creds.UserName;
            _dsc.ClientCredentials.Windows.ClientCredential.Password = _creds.Password;
            _dsc.ClientCredentials.UserName.UserName = _creds.UserName;
            _dsc.ClientCredentials.UserName.Password = _creds.Password;
            _dsc.ClientCredentials.HttpDigest.ClientCredential.UserName = _creds.UserName;
            _dsc.ClientCredentials.HttpDigest.ClientCredential.Password = _creds.Password;

            _dsc.LoadFormTemplateCompleted += DesignService_LoadFormTemplateCompleted;
            _dsc.LoadFormTemplateLastVersionCompleted += DesignService_LoadFormTemplateLastVersionCompleted;
        }

        void DesignService_LoadFormTemplateLastVersionCompleted(object sender, LoadFormTemplateLastVersionCompletedEventArgs e)
        {
            if (FormTemplateCompleted != null)
            {
                // Result is passed on only when there is no error and no cancellation; otherwise
                // subscribers get null.
                FormTemplateCompleted(this, e.Error == null && !e.Cancelled ? e.Result : null);
            }
        }

        void DesignService_LoadFormTemplateCompleted(object sender, LoadFormTemplateCompletedEventArgs e)
        {
            if (FormTemplateCompleted != null)
            {
                // Both load paths raise the same event, so subscribers cannot tell which request
                // finished.
                FormTemplateCompleted(this, e.Error == null && !e.Cancelled ? e.Result : null);
            }
        }
    }
}
