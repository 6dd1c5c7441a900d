/*
 * Tests CloudExport against CloudServiceStandIn, an in-process service that each test starts and
 * reaches through a DmsCloudServiceClient at the service's Address. The tests cover finding the
 * service and reading its database size, the free-space warning and error flags, starting an
 * export and polling it to its end, cancelling, and a service that is already gone. Each test's
 * service is disposed at the end of the test through await using, except in the service-down test,
 * which disposes it first.
 */
using CloudService;
using CloudServiceClient;
using CloudServiceClient.Enums;
using CloudServiceClient.Messages.Responses;
using Xunit;

namespace PumpControl.Tests.Cloud
{
    public class CloudExportTests
    {
        private static CloudExport Client(CloudServiceStandIn service) => new(new DmsCloudServiceClient(service.Address));

        private static async Task<ShortResponse> PollToEnd(CloudExport cloud, string job)
        {
            // Starting from Exporting makes the loop run at least once. It polls every 50 ms, up
            // to 100 times (about 5 s), and returns the last response, which can still be
            // Exporting if time runs out.
            ShortResponse response = new() { ExportState = ExportStates.Exporting };
            for (int i = 0; i < 100 && response.ExportState == ExportStates.Exporting; i++)
            {
                await Task.Delay(50);
                response = await cloud.GetExportState(job);
            }
            return response;
        }

        [Fact]
        public async Task Init_FindsServiceAndReadsDatabaseInfo()
        {
            await using var service = await CloudServiceStandIn.StartAsync();
            // 250 MB used against a 1 GB limit is read back as 1000 MB maximum, so 1 GB counts as
            // 1000 MB here, and 250 of 1000 is 25%, too low for a warning.
            service.SizeMb = 250;
            service.LimitGb = 1;
            var cloud = Client(service);

            await cloud.Init(false);

            Assert.True(cloud.Data.ServiceIsInstalled);
            Assert.True(cloud.Data.IsAvaillable);
            Assert.Equal(250, cloud.Data.UsedSpaceMB);
            Assert.Equal(1000, cloud.Data.MaxSpaceMB);
            Assert.Equal(25, cloud.Data.UsedSpaceInPercent);
            Assert.False(cloud.Data.FreeSpaceWarning);
        }

        [Fact]
        public async Task FreeSpace_WarningAndErrorRaiseOnlyOnChange()
        {
            await using var service = await CloudServiceStandIn.StartAsync();
            var cloud = Client(service);
            int warnings = 0, errors = 0;
            cloud.Data.FreeSpaceWarningStateChanged += () => warnings++;
            cloud.Data.FreeSpaceErrorStateChanged += () => errors++;

            // The second read at the same 950 MB must not raise the warning event again, so the
            // count stays (1, 0). At 990 MB the error flag is set and its event fires once.
            service.SizeMb = 950;
            await cloud.GetDatabaseInfo();
            await cloud.GetDatabaseInfo();
            Assert.True(cloud.Data.FreeSpaceWarning);
            Assert.False(cloud.Data.FreeSpaceError);
            Assert.Equal((1, 0), (warnings, errors));

            service.SizeMb = 990;
            await cloud.GetDatabaseInfo();
            Assert.True(cloud.Data.FreeSpaceError);
            Assert.Equal((1, 1), (warnings, errors));
        }

        [Fact]
        public async Task Export_IsPolledToCompletedAndListed()
        {
            await using var service = await CloudServiceStandIn.StartAsync();
            // An export that lasts 300 ms makes the first polls see Exporting before Completed.
            service.ExportDuration = TimeSpan.FromMilliseconds(300);
            var cloud = Client(service);

            ShortResponse started = await cloud.StartExportAsync("job-1");
            Assert.Equal(ExportStates.Exporting, started.ExportState);
            Assert.False(string.IsNullOrEmpty(started.OneJobPassword));
            // Starting the same job again while it runs still reports Exporting.
            Assert.Equal(ExportStates.Exporting, (await cloud.StartExportAsync("job-1")).ExportState);

            Assert.Equal(ExportStates.Completed, (await PollToEnd(cloud, "job-1")).ExportState);
            // After the export has ended, the job's own status still tells it is complete.
            Assert.Equal(ExportStates.Completed, (await cloud.GetExportState("job-1")).ExportState);

            JobResponse job = Assert.Single(await cloud.GetJobsWithStatuses());
            Assert.Equal("job-1", job.Identifier);
            Assert.True(job.IsCompleted);
        }

        [Fact]
        public async Task Export_LaggingUnitGivesProgressAndWarning()
        {
            await using var service = await CloudServiceStandIn.StartAsync();
            var cloud = Client(service);
            await cloud.StartExportAsync("job-1");
            DateTime now = DateTime.Now;

            // The service's last processed record is now, the job has recorded 100 s further.
            ShortResponse state = await cloud.GetExportState("job-1", now.AddSeconds(-100), now.AddSeconds(100), now.AddSeconds(90), now.AddSeconds(100), 30);

            // Progress of about 50 matches the service being halfway through the job's recorded
            // span, and the lagging unit gives one warning.
            Assert.Equal(ExportStates.Exporting, state.ExportState);
            Assert.InRange(state.Progress, 49, 51);
            Assert.Single(state.Warnings);
        }

        [Fact]
        public async Task Cancel_EndsExportAsError()
        {
            await using var service = await CloudServiceStandIn.StartAsync();
            var cloud = Client(service);
            await cloud.StartExportAsync("job-1");

            // A cancelled export ends as Error, and the listed job is not marked completed.
            await cloud.Cancel("job-1");

            Assert.Equal(ExportStates.Error, (await cloud.GetExportState("job-1")).ExportState);
            Assert.False(Assert.Single(await cloud.GetJobsWithStatuses()).IsCompleted);
        }

        [Fact]
        public async Task ServiceDown_InitFailsAndExportIsError()
        {
            var service = await CloudServiceStandIn.StartAsync();
            var cloud = Client(service);
            // The service is disposed before the first call. Init then reports it as neither
            // installed nor available, the export start returns Error with its errors, and the job
            // list comes back null rather than empty.
            await service.DisposeAsync();

            await cloud.Init(false);
            ShortResponse started = await cloud.StartExportAsync("job-1");

            Assert.False(cloud.Data.ServiceIsInstalled);
            Assert.False(cloud.Data.IsAvaillable);
            Assert.Equal(ExportStates.Error, started.ExportState);
            Assert.NotEmpty(started.Errors);
            Assert.Null(await cloud.GetJobsWithStatuses());
        }
    }
}
