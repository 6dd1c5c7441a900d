/*
 * Runs an embedded ASP.NET Core web server that answers GET /ping and accepts JSON PUT requests on
 * four fixed paths, turning each one into a DataReceived event. StartAsync builds the host, adds
 * one middleware per path through CreateEndpoint, and keeps the host so StopAsync can shut it
 * down. Port must be set before StartAsync and is overwritten afterwards with the port the server
 * reports. Each middleware deserializes the body to its DTO type, and RaiseEvent tags it with the
 * endpoint type and the sender's IPv4 address before the reply is sent.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using telnorel.dto;
using NLog;
using System;
using System.Threading.Tasks;

public class HttpListenerService
{
    public event EventHandler<HttpDataReceivedEventArgs>? DataReceived;
    private IHost _host = null!;
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    public int Port { get; set; } = 8080;
    public async Task<bool> StartAsync()
    {
        try
        {
            logger.Info("Starting HTTP listener...");
            var builder = WebApplication.CreateBuilder();

            // Enable HTTP APIs
            builder.WebHost.ConfigureKestrel(options =>
            {
                // Listens on all network interfaces on the configured port.
                options.ListenAnyIP(Port);
            });

            var app = builder.Build();
            app.MapGet("/ping", () => "ok");

            app.Use(CreateEndpoint<Readings>("/MELVARIA_RESTful_DA/readings/general", HttpEndpointType.Readings));
            app.Use(CreateEndpoint<Registration>("/MELVARIA_RESTful_DA/configuration/runtime/registration//request/", HttpEndpointType.Registration));
            app.Use(CreateEndpoint<Dm1Messages>("/MELVARIA_RESTful_DA/readings/j1939/dm1", HttpEndpointType.DM1));
            app.Use(CreateEndpoint<StwErrors>("/MELVARIA_RESTful_DA//errors/stwerror", HttpEndpointType.Errors));

            _host = app;

            await app.StartAsync();
            // Reads the port back from the first address the running server reports, so callers
            // see the port actually in use.
            Port = new Uri(app.Urls.First()).Port;

            return true;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Error starting HTTP listener");
            Console.WriteLine($"Error starting HTTP listener: {ex.Message}");
            return false;
        }
    }

    public async Task StopAsync()
    {
        if (_host != null) await _host.StopAsync();
    }

    /// <summary>
    /// Each returned middleware claims only a PUT whose path equals path exactly as a string. A
    /// request differing by case or by a single slash falls through to the next middleware.
    /// </summary>
    public Func<HttpContext, Func<Task>, Task> CreateEndpoint<T>(string path, HttpEndpointType endpointType)
    {
        return async (ctx, next) =>
        {
            if (ctx.Request.Method == HttpMethods.Put && ctx.Request.Path.Value == path)
            {
                var dto = await ctx.Request.ReadFromJsonAsync<T>();
                // A body that is the JSON literal null deserializes to null and is answered with
                // 400 without raising the event.
                if (dto == null)
                {
                    ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }

                IResult iresult;

                if (RaiseEvent(ctx, endpointType, dto) is IResult result)
                {
                    iresult = result;
                    await iresult.ExecuteAsync(ctx);
                }
                else
                {
                    ctx.Response.StatusCode = StatusCodes.Status200OK;
                }
                return;
            }
            await next();
        };
    }

    private IResult RaiseEvent<T>(HttpContext ctx, HttpEndpointType endpoint, T data)
    {
        // Mapping to IPv4 turns an IPv4-mapped IPv6 address into plain dotted form, so a device
        // yields the same key whichever socket family it arrives on. With no remote address the
        // key is an empty string.
        var senderIp = ctx.Connection.RemoteIpAddress?.MapToIPv4().ToString() ?? string.Empty;
        DataReceived?.Invoke(this, new HttpDataReceivedEventArgs
        {
            EndpointType = endpoint,
            SenderIp = senderIp,
            Data = data!
        });

        return Results.Ok();
    }
}

public class HttpDataReceivedEventArgs : EventArgs
{
    public HttpEndpointType EndpointType { get; init; }
    public string SenderIp { get; init; } = string.Empty;
    public object Data { get; init; } = default!;
}
