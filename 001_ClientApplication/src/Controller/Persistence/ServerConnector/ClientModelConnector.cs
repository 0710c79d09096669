using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using ClientApplication.Model;
using ClientApplication.Resources.Url;
using Newtonsoft.Json;
using Shared.Dto;
using Shared.Dto.Locator;

namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// This class implements methods to communicate with the server
    /// </summary>
    public class ClientModelConnector : IClientModelConnector
    {
        /// <summary>
        /// The http client that should be used to communicate with the server
        /// </summary>
        private HttpClient _httpClient = new HttpClient {Timeout = TimeSpan.FromSeconds(10)};
        
        /// <summary>
        /// The url on that the server listens
        /// </summary>
        private Uri _baseUri = new Uri(Resources.Url.Resources.BaseUrl);

        /// <summary>
        /// The jwt token that is received in the login response
        /// </summary>
        private string jwtToken;
        
        /// <summary>
        /// The base uri that must be specified.
        /// </summary>
        public string BaseUri
        {
            get => _baseUri.AbsoluteUri;
            set => _baseUri = new Uri(value);
        }
        
        /// <summary>
        /// The http client that must be specified.
        /// </summary>
        public HttpClient HttpClient
        {
            get => _httpClient;
            set
            {
                _httpClient = value;
                // Any injected client is forced to a ten second timeout, so a slow server shows up
                // as a failed task and later as a TimeOut status.
                _httpClient.Timeout = TimeSpan.FromSeconds(10);
            }
        }
        
        /// <inheritdoc />
        public virtual async Task<HttpResponseMessage> GetModelFromServer(string endpoint)
        {
            // Reads are always sent with the bearer token, so they only succeed after a login has
            // stored one.
            HttpRequestMessage requestMessage = GetGenericMessage(endpoint, HttpMethod.Get, true);
            return await HttpClient.SendAsync(requestMessage);
        }
        
        /// <inheritdoc />
        public virtual async Task<HttpResponseMessage> PostModelToServer(string endpoint, ModelDto modelToPost, bool authenticated)
        {
            HttpRequestMessage requestMessage = GetGenericMessage(endpoint, HttpMethod.Post, authenticated);
            var postContent = new StringContent(JsonConvert.SerializeObject(modelToPost), Encoding.UTF8, "application/json");
            requestMessage.Content = postContent;
            HttpResponseMessage result = await HttpClient.SendAsync(requestMessage);
            // Any endpoint whose text contains "login" has its response body stored as the token,
            // whatever the status code, so a failed login overwrites an earlier token.
            if (endpoint.Contains("login"))
            {
                // save token
                jwtToken = result.Content.ReadAsStringAsync().Result;
            }
            // The response is returned even if it reports an error; status handling is left to the
            // callers.
            return result;
        }
        
        /// <inheritdoc />
        public virtual async Task<HttpResponseMessage> DeleteModelInServer(string endpoint)
        {
            HttpRequestMessage requestMessage = GetGenericMessage(endpoint, HttpMethod.Delete, true);
            return await HttpClient.SendAsync(requestMessage);
        }

        /// <summary>
        /// A generic message wrapper for the http client.
        /// </summary>
        /// <param name="endpoint">The endpoint used for communication with the server</param>
        /// <param name="method">The http method for communication with the server</param>
        /// <param name="authenticated">A value indicating whether a header with an authentication jwt token should be provided</param>
        /// <returns>The prepared request message</returns>
        private HttpRequestMessage GetGenericMessage(string endpoint, HttpMethod method, bool authenticated)
        {
            HttpRequestMessage requestMessage = new HttpRequestMessage
            {
                Method = method,
            };
            if (authenticated)
            {
                 // Before any login, or after a failed one, the token here may be empty or hold an
                 // error body, and the request is still sent with it.
                 AuthenticationHeaderValue header = new AuthenticationHeaderValue("Bearer", jwtToken);
                 requestMessage.Headers.Authorization = header;
            }
            // A relative endpoint is resolved against the base address, so whether the base ends
            // in a slash decides whether its last path segment is kept or replaced.
            requestMessage.RequestUri = new Uri(_baseUri, endpoint);
            return requestMessage;
        }
    }
}
