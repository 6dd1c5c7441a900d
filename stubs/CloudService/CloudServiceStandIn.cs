// Stand-in for the DMS cloud export service (the maker's service that uploads logged jobs from the
// local database to the cloud), which can't be had. It runs one export at a time holding the jobs
// that clients start (a start during a running export joins it), moves each job on as time passes
// (its unit's last processed record follows the clock; the job completes after ExportDuration) and
// reports its database's size and limit (SizeMb, LimitGb). An export ends at the first request
// after all its jobs are done; a job is cancelled on request. Binds 127.0.0.1 only; port 0 takes a free port.
// Point the setting CloudApiBaseAddress at Address.
using System.Net;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CloudService
{
    public sealed class CloudServiceStandIn : IAsyncDisposable
    {
        private sealed class Job
        {
            public DateTime Started;
            public DateTime? LastProcessed;
            public string Password;
            public bool IsCompleted;
            public List<string> Errors = new();
            public bool Done => IsCompleted || Errors.Count > 0;
        }

        private readonly object _sync = new();
        private readonly Dictionary<string, Job> _jobs = new();
        private readonly List<string> _exportJobs = new();
        private string _exportId;
        private WebApplication _app;

        public string Address { get; private set; }
        public TimeSpan ExportDuration { get; set; } = TimeSpan.FromSeconds(10);
        public double SizeMb { get; set; }
        public double LimitGb { get; set; } = 1;

        public static async Task<CloudServiceStandIn> StartAsync(int port = 0)
        {
            var service = new CloudServiceStandIn();
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            app.MapGet("/api/export", () => service.Locked(service.ExportInfo));
            app.MapPost("/api/export", async (HttpRequest request) => service.Start(await request.ReadFromJsonAsync<string[]>()));
            app.MapGet("/api/export/errors", () => service.Locked(() => service._jobs.Where(j => j.Value.Errors.Count > 0)
                .ToDictionary(j => j.Key, j => j.Value.Errors.Select(e => new { ErrorMessage = e }).ToList())));
            app.MapPost("/api/export/cancel", async (HttpRequest request) => service.Cancel(await request.ReadFromJsonAsync<string>()));
            app.MapGet("/api/jobs", () => service.Locked(() => service._jobs.Keys.Select(service.JobStatus).ToList()));
            app.MapGet("/api/jobs/{id}", (string id) => service.Locked(() => service._jobs.ContainsKey(id) ? Results.Ok(service.JobStatus(id)) : Results.NotFound()));
            app.MapGet("/api/database", () => service.Locked(() => new { service.SizeMb, service.LimitGb }));
            await app.StartAsync();
            service._app = app;
            service.Address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return service;
        }

        /// <summary>Moves the running export on to now, then answers.</summary>
        private T Locked<T>(Func<T> answer)
        {
            lock (_sync)
            {
                Advance();
                return answer();
            }
        }

        private void Advance()
        {
            DateTime now = DateTime.Now;
            if (_exportId == null)
                return;
            if (_exportJobs.All(id => _jobs[id].Done))
            {
                _exportId = null;
                _exportJobs.Clear();
                return;
            }
            foreach (Job job in _exportJobs.Select(id => _jobs[id]).Where(j => !j.Done))
            {
                job.LastProcessed = now;
                job.IsCompleted = now - job.Started >= ExportDuration;
            }
        }

        private object ExportInfo() => new
        {
            ExportId = _exportId,
            Jobs = _exportJobs.ToDictionary(id => id, id => new
            {
                OneJobPassword = _jobs[id].Password,
                OneJobPasswordLink = $"{Address}/api/jobs/{Uri.EscapeDataString(id)}",
                HasErrors = _jobs[id].Errors.Count > 0,
                _jobs[id].IsCompleted,
                Units = new Dictionary<string, object> { ["1"] = new { _jobs[id].LastProcessed } }
            })
        };

        private object JobStatus(string id) => new
        {
            Identifier = id,
            IsExporting = _exportJobs.Contains(id) && !_jobs[id].Done,
            _jobs[id].IsCompleted,
            HasErrors = _jobs[id].Errors.Count > 0
        };

        private IResult Start(string[] ids) => Locked(() =>
        {
            if (ids == null || ids.Length == 0 || ids.Any(string.IsNullOrWhiteSpace))
                return Results.BadRequest(new { Messages = new[] { "No job identifier given." } });
            _exportId ??= Guid.NewGuid().ToString();
            foreach (string id in ids)
            {
                _jobs[id] = new Job { Started = DateTime.Now, Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)) };
                if (!_exportJobs.Contains(id))
                    _exportJobs.Add(id);
            }
            return Results.Ok(ExportInfo());
        });

        private IResult Cancel(string id) => Locked(() =>
        {
            if (id == null || !_exportJobs.Remove(id))
                return Results.NotFound();
            if (_exportJobs.Count == 0)
                _exportId = null;
            return Results.Ok();
        });

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
