using System;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Tests.Server
{
    /// <summary>
    /// The replacement server on its own address, for every test of the collection "server".
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public WebApplication App { get; } = global::Server.Program.Build(new[] { "--Logging:LogLevel:Default=Warning" });

        public ServerFixture()
        {
            App.StartAsync().Wait();
        }

        public void Dispose()
        {
            App.StopAsync().Wait();
        }

        public static string NewEmail() => Guid.NewGuid().ToString("N") + "@example.org";

        public static byte[] NewIdentifier() => Guid.NewGuid().ToByteArray()[..6];
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
