using System;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Server
{
    /// <summary>
    /// The replacement server on its own address, for every test of the collection "server".
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private WebApplication app;

        public ServerFixture()
        {
            Start();
        }

        public void Start()
        {
            app = global::Server.Program.Build(new[] { "--Logging:LogLevel:Default=Warning" });
            app.StartAsync().Wait();
        }

        public void Stop()
        {
            app.StopAsync().Wait();
        }

        public void Dispose() => Stop();

        public static string NewEmail() => Guid.NewGuid().ToString("N") + "@example.org";

        public static byte[] NewIdentifier() => Guid.NewGuid().ToByteArray()[..6];

        /// <summary>
        /// Sends a DTO to the server as the client does, with the token if one is given, and
        /// answers with the body.
        /// </summary>
        public static string Post(string endpoint, object body, string token = null)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, "http://localhost:32775/" + endpoint)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            if (token != null)
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            var response = client.Send(request);
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
