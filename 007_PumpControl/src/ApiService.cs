/*
 * Hosts a small HTTP JSON API on Kestrel that answers reading requests through a shared
 * MultiPumpControl. StartAsync builds a web application that listens on all interfaces at the
 * given port and registers one request handler that wraps the control object. It also makes enums
 * travel as strings in JSON, maps two POST routes, starts the host without blocking and keeps it
 * so StopAsync can shut it down. Both routes parse a ReadingsRequest body, answer 400 when it
 * deserializes to null, and let the handler's result write the response. Startup failures are
 * logged and reported as false instead of being thrown.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.Hosting;
using NLog;
using PumpControl.Api;
using PumpControl.Models.ApiService;

namespace PumpControl;

public class ApiService
{
    /// <summary>
    /// Passed to the singleton handler built in StartAsync, so every request works against this one
    /// instance.
    /// </summary>
    private readonly MultiPumpControl multiPumpControl;
    public ApiService(MultiPumpControl multiPumpControl) => this.multiPumpControl = multiPumpControl;

    /// <summary>
    /// Returns true once the server is listening; any exception while building or starting is
    /// logged and turns into false, so callers must check the result.
    /// </summary>
    public async Task<bool> StartAsync(int port)
    {
        try
        {
            logger.Info("Starting api on port : {port}", port);
            
            DebugLogReflectionInfo();

            var builder = WebApplication.CreateBuilder();
            builder.WebHost.ConfigureKestrel(options =>
            {
                logger.Info("Listening on ports {port}", port);
                // ListenAnyIP binds the port on every IPv4 and IPv6 interface, not only on
                // localhost.
                options.ListenAnyIP(port);
            });
            
            // A factory delegate is needed because the handler takes the existing
            // MultiPumpControl; as a singleton, one handler instance serves all concurrent
            // requests.
            builder.Services.AddSingleton<IApiRequestHandler>(_ => new ApiRequestHandler(multiPumpControl));
            
            builder.Services.ConfigureHttpJsonOptions(options =>
            {
                // With this converter, enum values in request and response bodies are read and
                // written by name instead of by number.
                options.SerializerOptions.Converters.Add(new JsonStringEnumConverter());
            });

            var app = builder.Build();
            app.MapPost("/readings", async context =>
            {
                try
                {
                    var body = await context.Request.ReadFromJsonAsync<ReadingsRequest>();
                    // ReadFromJsonAsync yields null only for a literal JSON null body; malformed
                    // JSON or a non-JSON content type throws instead and lands in the catch below.
                    if (body == null)
                    {
                        context.Response.StatusCode = StatusCodes.Status400BadRequest;
                        return;
                    }

                    var handler = context.RequestServices.GetRequiredService<IApiRequestHandler>();
                    // The handler builds a result object, and its ExecuteAsync writes the status
                    // and body to this response.
                    await handler.GetReadings(body).ExecuteAsync(context);
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error on api /readings");
                    // Rethrowing after logging lets the hosting pipeline still see the failure and
                    // answer with a server error.
                    throw;
                }
                
            });
            app.MapPost("/readingsShort", async context =>
            {
                try
                {
                    var body = await context.Request.ReadFromJsonAsync<ReadingsRequest>();
                    if (body == null)
                    {
                        context.Response.StatusCode = StatusCodes.Status400BadRequest;
                        return;
                    }

                    var handler = context.RequestServices.GetRequiredService<IApiRequestHandler>();
                    await handler.GetReadingsShort(body).ExecuteAsync(context);
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error on api /readingsShort");
                    throw;
                }
            });
            
            // Stored before starting, so StopAsync can also stop and dispose a host whose start
            // threw.
            apiHost = app;

            logger.Info("Running api webserver at port:{port}", port);
            // StartAsync returns once the server is listening, unlike RunAsync, so this method
            // completes while the host keeps serving in the background.
            await app.StartAsync();
            
            logger.Info("Top reached Api start at port:{port}", port);
            
            return true;
        }
        catch (Exception e)
        {
            logger.Error(e, "Failed to start api service");
            return false;
        }
    }

    private IHost? apiHost;

    /// <summary>
    /// Stops gracefully, disposes, then clears the field, so a second call or a call before any
    /// start does nothing.
    /// </summary>
    public async Task StopAsync()
    {
        if (apiHost != null)
        {
            await apiHost.StopAsync();
            apiHost.Dispose();
            apiHost = null;
        }
    }
    
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Logs the assembly location, working directories, ReadingsRequest properties and
    /// IApiRequestHandler method signatures, to show which types the API binds against; errors are
    /// only logged so they never stop startup.
    /// </summary>
    private static void DebugLogReflectionInfo()
    {
        try
        {
            var assembly = typeof(ApiService).Assembly;

            logger.Info("AssemblyName: {name}", assembly.FullName);
            logger.Info("Location: {loc}", assembly.Location);
            logger.Info("BaseDirectory: {base}", AppContext.BaseDirectory);
            logger.Info("CurrentDirectory: {cwd}", Environment.CurrentDirectory);

            var reqType = typeof(ReadingsRequest);
            logger.Info("ReadingsRequest Type: {type}", reqType.FullName);
            logger.Info("ReadingsRequest Assembly: {asm}", reqType.Assembly.FullName);

            var props = reqType.GetProperties();
            foreach (var p in props)
                logger.Info("Prop: {name}, Type: {type}, CanRead={read}, CanWrite={write}",
                    p.Name, p.PropertyType.FullName, p.CanRead, p.CanWrite);

            var handlerType = typeof(IApiRequestHandler);
            foreach (var m in handlerType.GetMethods())
            {
                logger.Info("Method: {name}", m.Name);

                foreach (var param in m.GetParameters())
                    logger.Info("   Method: {mname} Param: {pname} Type={ptype} HasDefault={hasdef}",
                        m.Name,
                        param.Name ?? "<null>",
                        param.ParameterType.FullName,
                        param.HasDefaultValue);
            }
        }
        catch (Exception e)
        {
            logger.Error(e, "Failed to log debug reflection info");
        }
    }
}
