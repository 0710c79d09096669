// Part of the replacement server (stubs/Server): the push hub. The server packages of the
// ASP.NET SignalR that the client uses are not served, so this speaks the part of that client's
// protocol which the client uses: negotiate, the server-sent events transport, start and abort,
// and hub messages for the client method onDeviceObserved.
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Shared.Dto.Locator;

namespace Server
{
    /// <summary>
    /// Holds the open event streams and writes each pushed batch to all of them.
    /// </summary>
    public class NotificationHub
    {
        private const string HubName = "notificationHub";
        private const string ClientMethod = "onDeviceObserved";

        private readonly ConcurrentDictionary<HttpResponse, SemaphoreSlim> streams = new ConcurrentDictionary<HttpResponse, SemaphoreSlim>();
        private static readonly JsonSerializerOptions AsDeclared = new JsonSerializerOptions();
        private long messageId;

        public void Map(WebApplication app, string path)
        {
            app.MapGet(path + "/negotiate", (HttpRequest request) => Results.Json(new
            {
                Url = path,
                ConnectionToken = Guid.NewGuid().ToString("N"),
                ConnectionId = Guid.NewGuid().ToString(),
                KeepAliveTimeout = (double?)null,
                DisconnectTimeout = 30.0,
                ConnectionTimeout = 110.0,
                TryWebSockets = false,
                // The client takes only the protocol version it asked for.
                ProtocolVersion = request.Query["clientProtocol"].ToString(),
                TransportConnectTimeout = 5.0,
                LongPollDelay = 0.0
            }, AsDeclared));
            app.MapGet(path + "/connect", Stream);
            app.MapGet(path + "/reconnect", Stream);
            app.MapGet(path + "/start", () => Results.Json(new { Response = "started" }, AsDeclared));
            app.MapPost(path + "/abort", () => Results.Ok());
        }

        /// <summary>
        /// Sends the batch to every connected client as one hub message.
        /// </summary>
        public void Push(ObservationCollectionDto observations)
        {
            string message = JsonSerializer.Serialize(new
            {
                C = Interlocked.Increment(ref messageId).ToString(),
                M = new[] { new { H = HubName, M = ClientMethod, A = new object[] { observations } } }
            });
            foreach (var stream in streams)
            {
                _ = Send(stream.Key, stream.Value, message);
            }
        }

        /// <summary>
        /// The server-sent events transport: the stream opens with the init message ("S":1), which
        /// the client takes as the transport being connected, and stays open until the client
        /// goes or the server stops.
        /// </summary>
        private async Task Stream(HttpContext context)
        {
            if (context.Request.Query["transport"] != "serverSentEvents")
            {
                context.Response.StatusCode = 400;
                return;
            }
            var response = context.Response;
            var gate = new SemaphoreSlim(1);
            response.ContentType = "text/event-stream";
            await Send(response, gate, "initialized");
            await Send(response, gate, JsonSerializer.Serialize(new { C = Interlocked.Read(ref messageId).ToString(), S = 1, M = Array.Empty<object>() }));
            streams[response] = gate;
            var stopping = context.RequestServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping;
            try
            {
                await Task.Delay(Timeout.Infinite, CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, stopping).Token);
            }
            catch (OperationCanceledException)
            {
            }
            streams.TryRemove(response, out _);
        }

        private static async Task Send(HttpResponse response, SemaphoreSlim gate, string data)
        {
            await gate.WaitAsync();
            try
            {
                await response.WriteAsync("data: " + data + "\n\n");
                await response.Body.FlushAsync();
            }
            catch (Exception)
            {
                // The client went away; its stream is dropped when its request ends.
            }
            finally
            {
                gate.Release();
            }
        }
    }
}
