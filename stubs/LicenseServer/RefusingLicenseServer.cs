// Stand-in for the maker's licence server (the online licence manager that the licence module asks for
// licence files), which can't be had. A licence-server stand-in always refuses: every request gets
// 403 Forbidden with {"is_valid":false,"error_message":...} (the field names of 007 Models/OlmCon).
// It binds 127.0.0.1 only; port 0 takes a free port. Point the setting DMS_LICENSE_SERVER at Address.
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LicenseServer
{
    public sealed class RefusingLicenseServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private RefusingLicenseServer(WebApplication app, string address)
        {
            _app = app;
            Address = address;
        }

        public string Address { get; }

        public static async Task<RefusingLicenseServer> StartAsync(int port = 0)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            app.Run(async context =>
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync("{\"is_valid\":false,\"error_message\":\"License refused.\"}");
            });
            await app.StartAsync();
            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new RefusingLicenseServer(app, address);
        }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
