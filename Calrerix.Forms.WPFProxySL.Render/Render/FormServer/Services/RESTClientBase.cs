/*
 * Base for the REST service clients: each instance owns one HttpClient aimed at a service's base
 * URL and optionally tagged with a ResourceGroupID header. Every request helper builds a relative
 * URL from a method name, path segments and query values, gets a token from GetEncodedToken for
 * the Bearer header, sends, passes the response to HttpExtensions.EnsureSuccess and then reads
 * text, a stream or Newtonsoft JSON. After Dispose every request fails with
 * ObjectDisposedException.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using System.Net.Http.Headers;
using Calrerix.Forms.Render.FormServer.Security;
using System.Windows;

namespace Calrerix.Forms.Render.FormServer.Services
{
    internal class RESTClientBase : IDisposable
    {
        /// <summary>
        /// Null after Dispose; GetClient uses that to detect a disposed instance.
        /// </summary>
        protected HttpClient _client;
        private JsonSerializer _jser;
        /// <summary>
        /// Window hosting the owner element, or null; handed to JwtTokenManager when a token is
        /// requested.
        /// </summary>
        private Window _uiOwner;


        /// <summary>
        /// Runs before every request, so a token is fetched per call and written to the client's
        /// default headers, which later requests on the same client also carry.
        /// </summary>
        private async Task<HttpClient> GetClient()
        {
            if (_client == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            var encodedToken = await GetEncodedToken();
            // A null or empty token leaves the Authorization header as it was, which is how
            // subclasses that return null send no Bearer token.
            if (!string.IsNullOrEmpty(encodedToken))
            {
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", encodedToken);
            }

            return _client;

        }

        /// <summary>
        /// baseUrl must be an absolute URI or the Uri constructor throws; it should end in a slash
        /// so method names resolve beneath it rather than replacing its last segment.
        /// </summary>
        public RESTClientBase(string baseUrl, string resourceGroupID, FrameworkElement ownerElement = null)
        {
            _uiOwner = ownerElement != null ?
                Window.GetWindow(ownerElement) :
                null;
            _client = new HttpClient()
            {
                BaseAddress = new Uri(baseUrl),
            };
            
            _jser = JsonSerializer.Create();

            // Set once on the default headers, so every request from this instance carries the
            // group ID; null or empty adds no header.
            if (!string.IsNullOrEmpty(resourceGroupID))
            {
                _client.DefaultRequestHeaders.Add("ResourceGroupID", resourceGroupID);
            }
        }

        public void Dispose()
        {
            _client.Dispose();
            _client = null;
        }


        /// <summary>
        /// One named query value; BuildUrl omits it when Value is null.
        /// </summary>
        public class QueryParam
        {
            public string Name { get; set; }

            public object Value { get; set; }

            public QueryParam(string name, object value)
            {
                Name = name;
                Value = value;
            }
        }

        #region HTTP Methods for REST API

        /// <summary>
        /// Returns the body as a string; the GET, POST, PUT and DELETE helpers below all follow the
        /// same build, authorize, send and check sequence.
        /// </summary>
        protected async Task<String> GetAsync(string methodName, object[] pathArgs= null, QueryParam[] queryArgs = null, CancellationToken ct = default)
        {
            var urlPath = BuildUrl(methodName, pathArgs, queryArgs);
            var client = await GetClient();
            var response = HttpExtensions.EnsureSuccess(await client.GetAsync(urlPath, ct));
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Hands the response content stream back for the caller to read.
        /// </summary>
        protected async Task<Stream> GetStreamAsync(string methodName, object[] pathArgs = null, QueryParam[] queryArgs = null, CancellationToken ct = default)
        {            
            var urlPath = BuildUrl(methodName, pathArgs, queryArgs);
            var client = await GetClient();            
            var response = HttpExtensions.EnsureSuccess(await client.GetAsync(urlPath, ct));
            return await response.Content.ReadAsStreamAsync();
        }

        protected async Task<TResponse> GetJsonAsync<TResponse>(string methodName, object[] pathArgs = null, QueryParam[] queryArgs = null, CancellationToken ct = default)
        {

            var urlPath = BuildUrl(methodName, pathArgs, queryArgs);
            var client = await GetClient();
            var response = HttpExtensions.EnsureSuccess(await client.GetAsync(urlPath, ct));
            var stream = await response.Content.ReadAsStreamAsync();

            // Deserializes straight from the stream with the shared serializer instead of reading
            // the body into a string first.
            var textReader = new JsonTextReader(new StreamReader(stream));
            return _jser.Deserialize<TResponse>(textReader);
        }

        protected async Task<String> PostAsync(string methodName, object[] pathArgs = null, QueryParam[] queryArgs = null, HttpContent bodyArg = null, CancellationToken ct = default)
        {

            var urlPath = BuildUrl(methodName, pathArgs, queryArgs);
            var client = await GetClient();
            var response = HttpExtensions.EnsureSuccess(await client.PostAsync(urlPath, bodyArg, ct));
            return await response.Content.ReadAsStringAsync();
        }

        protected async Task<TResponse> PostJsonAsync<TResponse>(string methodName, object[] pathArgs = null, QueryParam[] queryArgs = null, HttpContent content = null, CancellationToken ct = default)
        {
            var urlPath = BuildUrl(methodName, pathArgs, queryArgs);
            var client = await GetClient();
            var response = HttpExtensions.EnsureSuccess(await client.PostAsync(urlPath, content, ct));
            var stream = await response.Content.ReadAsStreamAsync();

            var textReader = new JsonTextReader(new StreamReader(stream));
            return _jser.Deserialize<TResponse>(textReader);
        }

        protected async Task<String> PutAsync(string methodName, object[] pathArgs = null, QueryParam[] queryArgs = null, HttpContent bodyArg = null, CancellationToken ct = default)
        {
            var urlPath = BuildUrl(methodName, pathArgs, queryArgs);
            var client = await GetClient();
            var response = HttpExtensions.EnsureSuccess(await client.PutAsync(urlPath, bodyArg, ct));
            return await response.Content.ReadAsStringAsync();
        }

        protected async Task<String> DeleteAsync(string methodName, object[] pathArgs = null, QueryParam[] queryArgs = null, CancellationToken ct = default)
        {
            var urlPath = BuildUrl(methodName, pathArgs, queryArgs:queryArgs);
            var client = await GetClient();
            var response = HttpExtensions.EnsureSuccess(await client.DeleteAsync(urlPath, ct));
            return await response.Content.ReadAsStringAsync();
        }

        #endregion

        #region Serialization helpers
        /// <summary>
        /// Uses JsonConvert defaults rather than the _jser instance, for bodies already read as
        /// text.
        /// </summary>
        protected T FromJson<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }


        /// <summary>
        /// Serializes with JsonConvert defaults and labels the body as UTF-8 application/json.
        /// </summary>
        protected StringContent ToJsonContent(object obj)
        {            
            var str = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            return new StringContent(str, Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Wraps the caller's stream and labels it application/octet-stream; the stream is read
        /// when the request is sent.
        /// </summary>
        protected StreamContent ToStreamContent(Stream data)
        {
            return new StreamContent(data)
            {
                Headers = { ContentType = new MediaTypeHeaderValue("application/octet-stream") }
            };
        }
        #endregion

        #region Url building

        /// <summary>
        /// Example: "LoadFormTemplateView", a Guid g as path argument, and version null,
        /// versionLabel "v 1", viewName "Main" give
        /// "LoadFormTemplateView/g?versionLabel=v%201&amp;viewName=Main". Escaping keeps a slash
        /// inside a path value within one segment.
        /// </summary>
        private string BuildUrl(string methodName, object[] pathArgs, QueryParam[] queryArgs)
        {
                    
            var builder = new StringBuilder(methodName);
            if (pathArgs != null && pathArgs.Length > 0)
            {
                foreach (object arg in pathArgs)
                {
                    builder.Append('/');
                    builder.Append(Uri.EscapeDataString(Convert.ToString(arg)));
                }
            }
            
            if (queryArgs!= null && queryArgs.Length > 0)
            {
                // fq marks that the "?" is still to be written; first turns true once a parameter
                // has been written, so every later one is preceded by "&".
                var fq = true;
                var first = false;
                foreach (var arg in queryArgs)
                {
                    // Null values are dropped entirely; if all are null no "?" is written.
                    if (arg.Value != null)
                    {
                        
                        if (fq)
                        {
                            builder.Append("?");
                            fq = false;
                        }
                        if (first)
                        {
                            builder.Append('&');
                        }
                        builder.Append(string.Format("{0}={1}", arg.Name, Uri.EscapeDataString(Convert.ToString(arg.Value))));
                        first = true;
                    }
                }
            }
            return builder.ToString();
        }
        #endregion

        #region Authentication

        /// <summary>
        /// Asks JwtTokenManager for a token on each request; user cancellation, an error or a
        /// missing token all surface as OperationCanceledException with different messages.
        /// Overridable so a client can supply its own token or none.
        /// </summary>
        protected virtual async Task<string> GetEncodedToken()
        {
            var tResult = await JwtTokenManager.GetTokenAsync(_uiOwner);
            if (tResult.IsUserCanceled)
            {
                throw new OperationCanceledException("Canceled by user");
            }
            if (tResult.IsError)
            {
                throw new OperationCanceledException("Authentication failed:" + tResult.Error);
            }
            if (tResult.Token == null)
            {
                throw new OperationCanceledException("Authentication failed: Unknownw error...");
            }
            var jwt = tResult.Token;
            // Sent as the compact header.payload.signature string built by GetFullEncoded.
            return jwt.GetFullEncoded();
        }

        #endregion
    }
}
