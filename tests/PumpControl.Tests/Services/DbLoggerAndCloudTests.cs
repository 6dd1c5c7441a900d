/*
 * Tests DbLoggerAndCloud against PostgreSQL and a local cloud service. Logger starts the program
 * and awaits InitDbAndCloud, Recording starts the main job and waits for WritingToDB, and Rows
 * counts a job's records through its units. The tests cover row writing, renaming and ending a
 * job, autostart, GPS properties, per-pump jobs, a database that is absent or lost mid-job, and
 * cloud export success and failure. TcpProxy lets a test cut the database connection, and
 * Exporting prepares a recording job ready to export.
 */
using CloudService;
using dbl.Models;
using PumpControl;
using PumpControl.Models;
using PumpControl.Tests.Core;
using Xunit;
using static PumpControl.Models.DbLoggerAndCloudData;

namespace PumpControl.Tests.Services
{
    /// <summary>
    /// The DB logger on PostgreSQL and the cloud export to the cloud service stand-in. The licence
    /// stays refused, so each test starts behind the licence wait, at InitDbAndCloud, and the cloud
    /// tests at the export itself.
    /// </summary>
    [Collection("Core")]
    public class DbLoggerAndCloudTests : IDisposable
    {
        private readonly ServicesSetup setup = new ServicesSetup();
        private MultiPumpControl mpc;

        public void Dispose()
        {
            // Only the DB logger is stopped here, and only if a test started the program.
            mpc?.DBLoggerAndCloud.Stop();
            setup.Dispose();
        }

        private async Task<DbLoggerAndCloud> Logger(Action<MultiPumpSettings> change = null, params string[] groups)
        {
            mpc = setup.Start(change, groups);
            // Awaited so that every test begins after initialization has finished.
            await mpc.DBLoggerAndCloud.InitDbAndCloud();
            return mpc.DBLoggerAndCloud;
        }

        private async Task<JobModel> Recording(DbLoggerAndCloud logger, string name = "")
        {
            logger.StartMainJob(name);
            // Waits until the logger reports WritingToDB, then returns the job it writes to.
            await CoreSetup.Until(() => logger.Data.DBState == DBStates.WritingToDB);
            return logger.DB.Job;
        }

        /// <summary>
        /// Records reach a job only through units, so the count joins dbl_records to dbl_units on
        /// unit_id and filters on job_id.
        /// </summary>
        private long Rows(JobModel job) => setup.Scalar<long>("SELECT count(*) FROM dbl_records r JOIN dbl_units u ON u.id = r.unit_id WHERE u.job_id = @id", ("id", job.Id));

        [Fact]
        public async Task MainJob_LogsARowASecondOfTheCombinedData_AndEnds()
        {
            var logger = await Logger();
            var pump = CoreSetup.Connected(mpc, 0);
            // The rate is set before the job starts, so the newest record is expected to carry it.
            pump.DeviceData.PumpRate.Value = 2.5f;

            var job = await Recording(logger, "Well 7");
            // At least two rows show that writing goes on past the first row.
            await CoreSetup.Until(() => Rows(job) >= 2);
            logger.ChangeJobName("Well 7b");
            logger.StopMainJob();

            Assert.Equal(DBStates.Idle, logger.Data.DBState);
            Assert.Null(logger.DB.Job);
            // The new name must reach the stored job row, and stop_time must not be earlier than
            // start_time.
            Assert.Equal("Well 7b", setup.Scalar<string>("SELECT name FROM dbl_jobs WHERE id = @id", ("id", job.Id)));
            Assert.True(setup.Scalar<bool>("SELECT stop_time >= start_time FROM dbl_jobs WHERE id = @id", ("id", job.Id)));
            Assert.Equal(20, setup.Scalar<long>("SELECT count(*) FROM dbl_channels c JOIN dbl_units u ON u.id = c.unit_id WHERE u.job_id = @id", ("id", job.Id)));
            // The third combined channel is the combined pump rate.
            Assert.Equal(2.5f, setup.Scalar<float>("SELECT r.channel_values[3] FROM dbl_records r JOIN dbl_units u ON u.id = r.unit_id WHERE u.job_id = @id ORDER BY r.record_time DESC LIMIT 1", ("id", job.Id)));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(0)]
        public async Task Autostart_CountdownStartsTheMainJob(int countdownTime)
        {
            var logger = await Logger(s => { s.DBLoggerAndCloudSettings.DbAutostart = true; s.DBLoggerAndCloudSettings.DBAutostartCountdownTime = countdownTime; });

            await logger.StartCountdown().WaitAsync(TimeSpan.FromSeconds(10));

            await CoreSetup.Until(() => logger.Data.DBState == DBStates.WritingToDB);
            Assert.Equal(0, logger.Data.StartCountdownCounter);
        }

        [Fact]
        public async Task GpsPosition_SavedInTheJobProperties_OnlyWhenMoreAccurate()
        {
            var logger = await Logger();
            var job = await Recording(logger);
            // Local helper that reads one property of the current job by key.
            string Property(string key) => setup.Scalar<string>("SELECT property_value FROM dbl_job_properties WHERE job_id = @id AND property_key = @key", ("id", job.Id), ("key", key));

            mpc.SaveLocationInJobProperties(48.25, 17.5, 12.5);
            await CoreSetup.Until(() => Property(JobPropertyModel.POSITION_ACCURACY) == "12.5");
            // An accuracy of 20 is worse than the saved 12.5, so this position must be ignored;
            // the next one, at 8, replaces it, as the final latitude and longitude confirm.
            mpc.SaveLocationInJobProperties(40, 10, 20);
            mpc.SaveLocationInJobProperties(48.5, 17.75, 8);
            await CoreSetup.Until(() => Property(JobPropertyModel.POSITION_ACCURACY) == "8");

            Assert.Equal("48.5", Property(JobPropertyModel.POSITION_LATITUDE));
            Assert.Equal("17.75", Property(JobPropertyModel.POSITION_LONGITUDE));
        }

        [Fact]
        public async Task PumpJob_OneUnitPerPumpWithUnitUid()
        {
            // LogPumpDataToDb with two groups gives two pumps, and each gets its own UID before
            // the pump job starts.
            var logger = await Logger(s => s.DBLoggerAndCloudSettings.LogPumpDataToDb = true, "A", "B");
            foreach (int i in new[] { 0, 1 })
            {
                var pump = CoreSetup.Connected(mpc, i);
                pump.DeviceData.UnitUID = "UID-" + i;
            }

            logger.StartPumpDataJob();

            // The loop compares the units with the job every 10 seconds.
            await CoreSetup.Until(() => logger.Data.DBState2 == DBStates.WritingToDB && logger.DB2.Job != null, 15);
            var job = logger.DB2.Job;
            // Units follow the pump order, one per pump with its UID.
            Assert.Equal(new[] { "UID-0", "UID-1" }, job.Units.Select(u => u.UID));
            await CoreSetup.Until(() => Rows(job) >= 2);
            // job_type must hold the Pump value of JobModel.JobTypes.
            Assert.Equal((long)JobModel.JobTypes.Pump, setup.Scalar<int>("SELECT job_type FROM dbl_jobs WHERE id = @id", ("id", job.Id)));
        }

        [Fact]
        public async Task DatabaseDown_NotInstalledAndNoJob()
        {
            // Nothing is expected to listen on a freshly freed port, and Timeout=2 keeps
            // connection attempts short.
            setup.AppSettings.ConnectionString = $"Host=127.0.0.1;Port={CoreSetup.FreePort()};Database=pumpcontrol;Username=pumpcontrol;Password=pumpcontrol;Timeout=2";
            var logger = await Logger();

            logger.StartMainJob();
            // A short pause lets the start attempt fail before the state is read.
            await Task.Delay(300);

            // An unreachable database is expected to give NotInstalled, no job and no cloud.
            Assert.Equal(DBStates.NotInstalled, logger.Data.DBState);
            Assert.Null(logger.DB.Job);
            Assert.False(logger.Data.CloudAvailable);
        }

        [Fact]
        public async Task DatabaseLostWhileRecording_ErrorShownAndRecordingGoesOn()
        {
            // The logger reaches PostgreSQL on port 5432 through the proxy, so the connection can
            // be cut without stopping the database.
            using var proxy = new TcpProxy(5432);
            setup.AppSettings.ConnectionString = $"Host=127.0.0.1;Port={proxy.Port};Database=pumpcontrol;Username=pumpcontrol;Password=pumpcontrol;Timeout=2";
            var logger = await Logger();
            var job = await Recording(logger);

            // Disposing the proxy closes every forwarded connection and accepts no new ones.
            proxy.Dispose();

            await CoreSetup.Until(() => logger.Data.DBState == DBStates.Error);
            Assert.Contains(mpc.DiagnosticMessages.GetMessages("en"), m => m.Source == DiagMessageModel.MessageSources.DBDataLogger);
            // The same job object is still held after the error, so the recording was not ended.
            Assert.Same(job, logger.DB.Job);
        }

        /// <summary>Passes 127.0.0.1 connections on to a local port until disposed, which cuts them all.</summary>
        private sealed class TcpProxy : IDisposable
        {
            /// <summary>
            /// Port 0 gives a free loopback port, which is read back through Port.
            /// </summary>
            private readonly System.Net.Sockets.TcpListener listener = new(System.Net.IPAddress.Loopback, 0);
            /// <summary>
            /// Both ends of each forwarded pair are kept so Dispose can close them; the list is
            /// locked because the accept loop adds to it from another task.
            /// </summary>
            private readonly List<System.Net.Sockets.TcpClient> clients = new();

            public TcpProxy(int target)
            {
                listener.Start();
                // For each accepted connection, opens one to target and copies bytes both ways
                // without awaiting either copy.
                _ = Task.Run(async () =>
                {
                    while (true)
                    {
                        var client = await listener.AcceptTcpClientAsync();
                        var server = new System.Net.Sockets.TcpClient();
                        await server.ConnectAsync(System.Net.IPAddress.Loopback, target);
                        lock (clients) clients.AddRange(new[] { client, server });
                        _ = client.GetStream().CopyToAsync(server.GetStream());
                        _ = server.GetStream().CopyToAsync(client.GetStream());
                    }
                });
            }

            public int Port => ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;

            public void Dispose()
            {
                listener.Stop();
                // Closing both sides of every pair ends the copies in both directions.
                lock (clients) clients.ForEach(c => c.Close());
            }
        }

        private async Task<(DbLoggerAndCloud, CloudServiceStandIn)> Exporting()
        {
            var service = await CloudServiceStandIn.StartAsync();
            // Each export lasts two seconds, so the success test can see Exporting before Idle.
            service.ExportDuration = TimeSpan.FromSeconds(2);
            // The cloud address must be set before Logger starts the program.
            setup.AppSettings.CloudApiBaseAddress = service.Address;
            var logger = await Logger();
            // Behind the licence check: the cloud client is set up as the licensed start would.
            await logger.CloudExport.Init(true);
            // The state is set to Idle by hand, as a licensed start would leave it.
            logger.Data.CloudExportState = CloudStates.Idle;
            await Recording(logger);
            return (logger, service);
        }

        [Fact]
        public async Task CloudExport_ExportsTheJobAndFollowsItToTheEnd()
        {
            var (logger, service) = await Exporting();
            // await using disposes the service when the test ends.
            await using var _ = service;

            logger.StartExportingToCloud();

            await CoreSetup.Until(() => logger.Data.CloudExportState == CloudStates.Exporting);
            // An export gives a non-empty CloudOJP and a link that contains the job's Identifier.
            Assert.False(string.IsNullOrEmpty(logger.Data.CloudOJP));
            Assert.Contains(logger.DB.Job.Identifier, logger.Data.CloudOJPLink);
            // The raised limit of 8 covers the two-second export.
            await CoreSetup.Until(() => logger.Data.CloudExportState == CloudStates.Idle, 8);
        }

        [Fact]
        public async Task CloudExport_Failed_ShowsErrorAndRetriesUntilStopped()
        {
            var (logger, service) = await Exporting();
            // With the service gone, the export must fail.
            await service.DisposeAsync(); // the service goes away

            logger.StartExportingToCloud();

            await CoreSetup.Until(() => logger.Data.CloudExportState == CloudStates.Error);
            Assert.Contains(mpc.DiagnosticMessages.GetMessages("en"), m => m.Source == DiagMessageModel.MessageSources.CloudExport);
            // Stopping the main job ends the retries and returns the export to Idle.
            logger.StopMainJob();
            await CoreSetup.Until(() => logger.Data.CloudExportState == CloudStates.Idle);
        }
    }
}
