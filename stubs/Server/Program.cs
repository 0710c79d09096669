// Replacement of the server the app talks to, which is not part of the project: the REST API and
// the push hub of its contract, with all state in memory, on http://localhost:32775/.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// The server with its store and hub; settings: urls (default http://localhost:32775/) and
        /// AppSecret (default the client's YOUR_APP_SECRET).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://localhost:32775/");
            builder.Services.AddSingleton<Store>();
            builder.Services.AddSingleton<NotificationHub>();
            builder.Services.AddControllers().AddApplicationPart(typeof(Program).Assembly).AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);

            var app = builder.Build();
            app.MapControllers();
            app.Services.GetRequiredService<NotificationHub>().Map(app, "/notificationhub/signalr");
            return app;
        }
    }
}
