using System.Net.Http;

namespace Calrerix.Forms.Render.FormServer.Services
{
    internal static class HttpExtensions
    {
        /// <summary>
        /// Returns the response when its status code indicates success, otherwise throws
        /// HttpResponseCodeException with the status and the text the server sent as details.
        /// </summary>
        public static HttpResponseMessage EnsureSuccess(this HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // HttpClient buffers the content before the awaited call returns, so reading it here doesn't block.
                var details = response.Content?.ReadAsStringAsync().Result;
                throw new HttpResponseCodeException(false, response.StatusCode, response.ReasonPhrase, details);
            }
            return response;
        }
    }
}
