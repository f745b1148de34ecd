namespace Calrerix.Forms.Render.FormServer.Services.RESTful
{
    /// <summary>
    /// The Form Server connection of a publish window: the design service it saves and publishes
    /// templates through, shared with the forms explorer that shows the server's folders.
    /// </summary>
    public class FormServerClient
    {
        public IFSDesignService DesignService { get; }

        internal FormServerClient(IFSDesignService designService)
        {
            DesignService = designService;
        }
    }
}
