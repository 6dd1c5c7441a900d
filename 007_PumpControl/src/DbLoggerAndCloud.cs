/*
 * Runs two recording pipelines on one connection string. The main job writes the combined
 * controller readings into DB once a second. The pump job writes per-pump channel data into DB2 at
 * a configurable period. Each job can be exported through its own cloud client. The constructor
 * builds the helpers and starts InitData, which waits for the license and the first device
 * settings, initialises storage, starts the pump loop and, if enabled, the autostart countdown.
 * Every loop and export task has its own CancellationTokenSource, and the state fields in Data
 * decide which start and stop calls take effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using dbl;
using dbl.Models;
using CloudServiceClient;
using System.Threading;
using PumpControl.Models;
using CloudServiceClient.Messages.Responses;
using CloudServiceClient.Enums;

namespace PumpControl
{
	public class DbLoggerAndCloud
	{
		private const int maxJobNameLength = 5;
		/// <summary>
		/// Cancels the main export task started by StartExportingToCloud; StopMainJob cancels it
		/// together with the recording loop.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource_Cloud;
		/// <summary>
		/// Shared by the autostart countdown and the main recording loop, so cancelling it in
		/// StartMainJob or StopMainJob ends whichever of the two is running.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// Owns the LogPumpData loop; StartPumpDataJob cancels the old source before replacing it.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource_PumpData;
		/// <summary>
		/// Owns the pump export task; StartExportingToCloud2 and StopPumpDataJob(true) cancel it.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource_PumpDataCloud;

		public DbLoggerAndCloudSettings Settings { get; set; } = new DbLoggerAndCloudSettings();
		public DbLoggerAndCloudData Data { get; set; } = new DbLoggerAndCloudData();
		/// <summary>
		/// Holds the main job and is created with the delete-oldest and archive settings; DB2 uses
		/// the same connection string with its default options and holds the pump job.
		/// </summary>
		public DB DB { get; set; }
		public DB DB2 { get; set; }
		/// <summary>
		/// Two clients built from the same base address, one per job, so each export keeps its own
		/// state and connection flags.
		/// </summary>
		public CloudExport CloudExport { get; set; }
		public CloudExport CloudExport2 { get; set; }

		private readonly MultiPumpControl multiPumpControl = null;
		/// <summary>
		/// Set by the controller's event handler and polled once a second by InitData.
		/// </summary>
		private bool FirstDeviceSettingsLoaded = false;
		/// <summary>
		/// Set while InsertNewJob is creating a job, so a second caller arriving meanwhile first
		/// blocks for 1.5 seconds.
		/// </summary>
		private bool useAnother = false;
		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		public DbLoggerAndCloud(MultiPumpControl multiPumpControl)
		{
			this.multiPumpControl = multiPumpControl;

			// Replaces the default Settings instance with the one held in the controller's
			// settings, before the databases below read their options from it.
			Settings = multiPumpControl.Settings.DBLoggerAndCloudSettings;
			// Subscribed before InitData starts, because InitData waits on the flag this handler
			// sets.
			multiPumpControl.FirstDeviceSettingsLoaded += FirstDeviceSettingsLoaded_Event;

			AppSettings appSettings = multiPumpControl.AppSettings;

			DB = new(multiPumpControl.AppSettings.ConnectionString, Settings.DeleteOldestJobsEnabled,
				Settings.DeleteOldestJobThreshold, Settings.ArchiveBeforeDeleting);
			DB2 = new(multiPumpControl.AppSettings.ConnectionString);

			CloudExport = new(new DmsCloudServiceClient(multiPumpControl.AppSettings.CloudApiBaseAddress));
			CloudExport2 = new(new DmsCloudServiceClient(multiPumpControl.AppSettings.CloudApiBaseAddress));

			// Not awaited, so the constructor returns at once and all initialisation continues in
			// the background.
			Task.Factory.StartNew(InitData);
		}

		private void FirstDeviceSettingsLoaded_Event(object? sender)
		{
			FirstDeviceSettingsLoaded = true;
			Debug.WriteLine(Readings.CommonMessageTable[004]);
		}

		/// <summary>
		/// The order matters: storage is initialised first so that the state checks in
		/// StartPumpDataJob and StartCountdown see Idle only when the databases are installed.
		/// </summary>
		private async Task InitData()
		{
			await InitDbAndCloudWhenLicenseLoaded();
			while (!FirstDeviceSettingsLoaded)
			{
				await Task.Delay(TimeSpan.FromSeconds(1));
			}
			// Starts the loop only when InitDbAndCloud left DBState2 at Idle, that is when both
			// databases are installed.
			StartPumpDataJob();
			if (Settings.DbAutostart)
			{
				await StartCountdown();
			}
		}

		/// <summary>
		/// Polls once a second with no timeout, so nothing is initialised until the license reports
		/// it is loaded.
		/// </summary>
		private async Task InitDbAndCloudWhenLicenseLoaded()
		{
			while (!multiPumpControl.License.IsLoaded)
			{
				await Task.Delay(TimeSpan.FromSeconds(1));
			}
			await InitDbAndCloud();
			if (DB.Data.IsInstalled)
			{
				// Called once at start-up for the Universal and Pump job types, and only when the
				// main database is installed.
				DB.UpdateStopTimes(new int[] { (int)JobModel.JobTypes.Universal, (int)JobModel.JobTypes.Pump });
			}
		}

		/// <summary>
		/// Initialises DB with true and DB2 with false, and the cloud clients the same way.
		/// Free-space and connection events are attached only to DB and CloudExport, so those
		/// messages are raised for the first pair alone.
		/// </summary>
		public async Task InitDbAndCloud()
		{
			DB.Init(true);
			if (DB.Data.IsInstalled)
			{
				DB.Data.FreeSpaceWarningStateChanged += DbLoggerAndCloud_FreeSpaceWarningStateChanged_Event;
				DB.Data.FreeSpaceErrorStateChanged += DbLoggerAndCloud_FreeSpaceErrorStateChanged_Event;
				Data.DBState = DbLoggerAndCloudData.DBStates.Idle;
				logger.Info(Readings.CommonMessageTable[005]);
			}
			else
			{
				logger.Error(Readings.CommonMessageTable[006]);
				Data.DBState = DbLoggerAndCloudData.DBStates.NotInstalled;
			}

			// Cloud export needs a valid license and an installed, idle main database; otherwise
			// CloudAvailable is cleared and CloudExportState is left as it was.
			if (multiPumpControl.License.CloudExportIsValid && DB.Data.IsInstalled && Data.DBState == DbLoggerAndCloudData.DBStates.Idle)
			{
				await CloudExport.Init(true);
				if (CloudExport.Data.ServiceIsInstalled)
				{
					CloudExport.Data.InternetConnectionStateChanged += CloudExport_InternetConnectionStateChange_Event;
					CloudExport.Data.FreeSpaceWarningStateChanged += CloudExport_FreeSpaceWarningStateChanged_Event;
					CloudExport.Data.FreeSpaceErrorStateChanged += CloudExport_FreeSpaceErrorStateChanged_Event;
					Data.CloudExportState = DbLoggerAndCloudData.CloudStates.Idle;
					logger.Info(Readings.CommonMessageTable[007]);
					Data.CloudAvailable = true;
				}
				else
				{
					Data.CloudAvailable = false;
					logger.Warn(Readings.CommonMessageTable[008]);
					Data.CloudExportState = DbLoggerAndCloudData.CloudStates.ServiceNotInstalled;
				}
			}
			else
			{
				Data.CloudAvailable = false;
			}

			// The second pair is set up only when the main database is installed. If it is not,
			// DBState2 is not set here, and the pump loop starts only if DBState2 is already Idle.
			if (DB.Data.IsInstalled)
			{
				DB2.Init(false);
				if (DB2.Data.IsInstalled)
				{
					Data.DBState2 = DbLoggerAndCloudData.DBStates.Idle;
				}
				else
				{
					Data.DBState2 = DbLoggerAndCloudData.DBStates.NotInstalled;
				}

				// CloudExport2 is initialised only when the first cloud service was found, so a
				// missing service leaves CloudExportState2 untouched.
				if (CloudExport.Data.ServiceIsInstalled)
				{

					if (multiPumpControl.License.CloudExportIsValid && DB2.Data.IsInstalled && Data.DBState2 == DbLoggerAndCloudData.DBStates.Idle)
					{
						await CloudExport2.Init(false);
						if (CloudExport2.Data.ServiceIsInstalled)
						{
							logger.Info(Readings.CommonMessageTable[009]);
							Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.Idle;
						}
						else
						{
							Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.ServiceNotInstalled;
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the timestamp and text of a diagnostic message into a new database event; it
		/// never returns null.
		/// </summary>
		private dbl.Models.EventModel? LogMsgFilter(DiagMessageModel diagMessage)
		{
			dbl.Models.EventModel _eventModel = new(diagMessage.Timestamp, diagMessage.Text);
			return _eventModel;
		}

		/// <summary>
		/// On reconnection, the message that the export loops raise with true when the connection
		/// is lost is posted with false for both export sources; on loss, the handler only logs and
		/// leaves raising the error to the export loops.
		/// </summary>
		private void CloudExport_InternetConnectionStateChange_Event()
		{
			CloudExport2.Data.InternetConnection = CloudExport.Data.InternetConnection;
			if (CloudExport.Data.InternetConnection)
			{
				logger.Info(Readings.CommonMessageTable[012]);
				Debug.WriteLine(Readings.CommonMessageTable[012]);
				multiPumpControl.LogMsg(Readings.CommonMessageTable[013], DiagMessageModel.MessageSources.CloudExport,
				DiagMessageModel.MessageType.Error, false);
				multiPumpControl.LogMsg(Readings.CommonMessageTable[013], DiagMessageModel.MessageSources.CloudExport2,
				DiagMessageModel.MessageType.Error, false);
			}
			else
			{
				logger.Error(Readings.CommonMessageTable[014]);
				Debug.WriteLine(Readings.CommonMessageTable[014]);
			}
		}

		/// <summary>
		/// While the free-space error is active, the warning is passed false, so only one of
		/// warning and error is raised at a time.
		/// </summary>
		private void DbLoggerAndCloud_FreeSpaceWarningStateChanged_Event()
		{
			if (!DB.Data.FreeSpaceError)
				multiPumpControl.LogMsg(Readings.CommonMessageTable[015], DiagMessageModel.MessageSources.DBDataLogger, DiagMessageModel.MessageType.Warning, DB.Data.FreeSpaceWarning);
			else
				multiPumpControl.LogMsg(Readings.CommonMessageTable[015], DiagMessageModel.MessageSources.DBDataLogger, DiagMessageModel.MessageType.Warning, false);
		}

		/// <summary>
		/// Raises or clears the error from the current flag, and stops both the main and pump jobs
		/// only when the error has become active.
		/// </summary>
		private void DbLoggerAndCloud_FreeSpaceErrorStateChanged_Event()
		{
			multiPumpControl.LogMsg(Readings.CommonMessageTable[020], DiagMessageModel.MessageSources.DBDataLogger, DiagMessageModel.MessageType.Error, DB.Data.FreeSpaceError);
			if (DB.Data.FreeSpaceError)
				Stop();
		}

		/// <summary>
		/// Same rule as the database warning: the cloud warning is suppressed while the cloud
		/// free-space error is active.
		/// </summary>
		private void CloudExport_FreeSpaceWarningStateChanged_Event()
		{
			if (!CloudExport.Data.FreeSpaceError)
				multiPumpControl.LogMsg(Readings.CommonMessageTable[016], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Warning, CloudExport.Data.FreeSpaceWarning);
			else
				multiPumpControl.LogMsg(Readings.CommonMessageTable[016], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Warning, false);
		}

		private void CloudExport_FreeSpaceErrorStateChanged_Event()
		{
			multiPumpControl.LogMsg(Readings.CommonMessageTable[016], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Error, CloudExport.Data.FreeSpaceError);
			// Stops the export and asks the service to cancel the job, but StopExportingToCloud
			// acts only while the state is Exporting.
			if (CloudExport.Data.FreeSpaceError)
				StopExportingToCloud(true);
		}

		/// <summary>
		/// Counts down once a second while the main database is Idle. The loop ends on
		/// cancellation, when autostart is switched off, when DBState leaves Idle, or when the
		/// counter reaches zero and StartMainJob is called. Example: with a countdown time of 5,
		/// the counter goes 4, 3, 2, 1, 0 over about five seconds, and the job starts on the fifth
		/// pass; with a countdown time of 0 it starts on the first.
		/// </summary>
		public async Task StartCountdown()
		{
			// A new source per countdown; StartMainJob and StopMainJob cancel through this same
			// field.
			cancellationTokenSource = new CancellationTokenSource();
			Data.StartCountdownCounter = Settings.DBAutostartCountdownTime;
			while (Data.DBState == DbLoggerAndCloudData.DBStates.Idle && !cancellationTokenSource.IsCancellationRequested)
			{
				await Helper.Delay(TimeSpan.FromSeconds(1), cancellationTokenSource.Token);
				if (Settings.DbAutostart)
				{
					if ((Data.StartCountdownCounter > 0) || (Settings.DBAutostartCountdownTime == 0))
					{
						Data.StartCountdownCounter--;
						if (Data.StartCountdownCounter <= 0)
						{
							StartMainJob(Readings.EmptyString);
							break;
						}
					}
				}
				else
				{
					break;
				}
			}
			// Cleared on every exit path, so a stopped or finished countdown always shows zero.
			Data.StartCountdownCounter = 0;
		}

		/// <summary>
		/// Used by both the main task and the pump loop. StartJob is called only when NewJob
		/// succeeded, and either failure returns false.
		/// </summary>
		private bool InsertNewJob(DB db, JobModel job)
		{
			bool success = false;

			// Blocks the calling thread rather than awaiting, so a pump loop that meets a main-job
			// insert in progress stalls for 1.5 seconds.
			if (useAnother)
				Task.Delay(TimeSpan.FromSeconds(1.5)).Wait();
			useAnother = true;
			success = db.NewJob(job);
			if (success)
			{
				success = db.StartJob();
			}
			useAnother = false;
			return success;
		}

		/// <summary>
		/// Stops the pump job with cancelExport true, which also cancels any running pump export.
		/// </summary>
		public void Stop()
		{
			StopMainJob();
			StopPumpDataJob(true);
		}

		/// <summary>
		/// Acts only from Idle, so a second call while recording is ignored. It cancels any
		/// countdown, creates the job, then loops once a second: it copies the readings into the
		/// job, inserts a row, and updates the job properties, until StopMainJob cancels the token.
		/// </summary>
		public void StartMainJob(string jobName = "")
		{
			if (Data.DBState == DbLoggerAndCloudData.DBStates.Idle)
			{
				cancellationTokenSource?.Cancel();
				Data.StartCountdownCounter = 0;

				cancellationTokenSource = new CancellationTokenSource();
				var token = cancellationTokenSource.Token; // the countdown that StopMainJob re-arms replaces the field
				new Task(async () =>
				{
					Debug.WriteLine(Readings.CommonMessageTable[019]);
					JobModel job = CreateDBJob(jobName);

					logger.Info(Readings.CommonMessageTable[017] + jobName + Readings.CommonMessageTable[018]);
					if (InsertNewJob(DB, job))
					{
						// WritingToDB must be set before the autostart export, because
						// StartExportingToCloud refuses to start in any other state.
						Data.DBState = DbLoggerAndCloudData.DBStates.WritingToDB;
						multiPumpControl.LogMsg(Readings.CommonMessageTable[021], DiagMessageModel.MessageSources.DBDataLogger, DiagMessageModel.MessageType.Error, false);

						if (Settings.CloudAutostart)
							StartExportingToCloud();

						// A failed insert sets Error but does not end the loop; the next
						// successful insert puts the state back to WritingToDB and clears the
						// message.
						while (!token.IsCancellationRequested)
						{
							UpdateDbJobData();
							if (DB.InsertData())
							{
								Data.DBState = DbLoggerAndCloudData.DBStates.WritingToDB;
								multiPumpControl.LogMsg(Readings.CommonMessageTable[022], DiagMessageModel.MessageSources.DBDataLogger, DiagMessageModel.MessageType.Error, false);
							}
							else
							{
								Data.DBState = DbLoggerAndCloudData.DBStates.Error;
								multiPumpControl.LogMsg(Readings.CommonMessageTable[022], DiagMessageModel.MessageSources.DBDataLogger, DiagMessageModel.MessageType.Error, true);
								logger.Error(Readings.CommonMessageTable[023] + jobName + Readings.CommonMessageTable[018]);
							}
							// Runs on every pass, whether or not the insert succeeded.
							DB.UpdateJobProperties();
							await Helper.Delay(TimeSpan.FromSeconds(1), token);
						}
					}
					else
					{
						logger.Error(Readings.CommonMessageTable[024] + jobName + Readings.CommonMessageTable[018]);
						Data.DBState = DbLoggerAndCloudData.DBStates.Error;
						multiPumpControl.LogMsg(Readings.CommonMessageTable[021], DiagMessageModel.MessageSources.DBDataLogger, DiagMessageModel.MessageType.Error, true);
					}
					Debug.WriteLine(Readings.CommonMessageTable[025]);
				}, cancellationTokenSource.Token).Start();
			}
		}

		/// <summary>
		/// Does nothing when no main job exists. Otherwise it cancels recording and export, stops
		/// the job, returns both main states to Idle, and re-arms the countdown when autostart is
		/// on, which starts recording again after the countdown time.
		/// </summary>
		public void StopMainJob()
		{
			if (DB.Job != null)
			{
				cancellationTokenSource?.Cancel();
				cancellationTokenSource_Cloud?.Cancel();

				DB.StopJob();
				Data.DBState = DbLoggerAndCloudData.DBStates.Idle;
				Data.CloudExportState = DbLoggerAndCloudData.CloudStates.Idle;
				if (Settings.DbAutostart)
				{
					_ = Task.Factory.StartNew(StartCountdown);
				}
			}
		}

		/// <summary>
		/// Builds one unit, numbered 1, that holds every controller channel. The default name is a
		/// prefix plus the local time in the current culture's format; a non-empty jobName replaces
		/// it.
		/// </summary>
		private JobModel CreateDBJob(string jobName = "")
		{
			List<UnitModel> units = new();

			units.Add(new UnitModel(1, Readings.CommonMessageTable[028], Readings.EmptyString, Readings.DataBaseFIelds.UnitManufacturer, Readings.CommonMessageTable[029], Readings.EmptyString,
					Readings.EmptyString, ConvertToDbLoggerChannelList(multiPumpControl.DasChannels)));

			JobModel job = new JobModel(Readings.CommonMessageTable[030] + DateTime.Now.ToString(), JobModel.JobTypes.Universal, units);
			if (!string.IsNullOrEmpty(jobName))
				job.Name = jobName;
			return job;
		}

		/// <summary>
		/// Renaming only works while the job is WritingToDB or Warning; in any other state the call
		/// is silently ignored.
		/// </summary>
		public void ChangeJobName(string newName)
		{
			if (DB.Job != null)
			{
				if (Data.DBState == DbLoggerAndCloudData.DBStates.WritingToDB || Data.DBState == DbLoggerAndCloudData.DBStates.Warning)
				{
					DB.Job.Name = newName;
					DB.UpdateJob();
				}
			}
		}

		/// <summary>
		/// Maps channels by position. Each channel's Id is passed for both identifier arguments,
		/// and every channel gets the Universal job type, including pump channels.
		/// </summary>
		private List<dbl.Models.ChannelModel> ConvertToDbLoggerChannelList(List<PumpControl.Models.ChannelModel> channels)
		{
			List<dbl.Models.ChannelModel> list = new();
			for (int i = 0; i < channels.Count; i++)
			{
				PumpControl.Models.ChannelModel c = channels[i];
				list.Add(new(c.Id, c.Id, c.Unit, c.Translations, Readings.EmptyString, ((int)JobModel.JobTypes.Universal)));
			}
			return list;
		}

		/// <summary>
		/// Copies the combined readings by position into unit 0's channels. The data array must be
		/// at least as long as the channel list; for example, with 3 channels, data[0] to data[2]
		/// are used and any extra values are ignored.
		/// </summary>
		private void UpdateDbJobData()
		{
			// update Dasu channel data in the database
			int channelIndex = 0;
			float[] data = multiPumpControl.GetCombinedData();
			for (int i = 0; i < DB.Job!.Units[0].Channels.Count; i++)
			{
				DB.Job!.Units[0].Channels[channelIndex++].Value = data[i];
			}
		}

		public void StartExportingToCloud()
		{
			// Needs an available cloud client and an active main recording; otherwise it logs
			// whether a job exists and both current states.
			if (CloudExport.Data.IsAvaillable && Data.DBState == DbLoggerAndCloudData.DBStates.WritingToDB)
			{
				cancellationTokenSource_Cloud = new CancellationTokenSource();
				_ = Task.Factory.StartNew(ExportDataToCloudJob, cancellationTokenSource_Cloud.Token);
			}
			else
			{
				logger.Error($"{Readings.CommonMessageTable[031]}{DB.Job == null}" +
					$"{Readings.CommonMessageTable[032]}{Data.CloudExportState}{Readings.CommonMessageTable[033]}{Data.DBState}");
			}
		}

		/// <summary>
		/// Waits, checking once a second, until CloudExportState is Idle, so an earlier export that
		/// is still running or retrying finishes first. It then exports the current job by its
		/// Identifier.
		/// </summary>
		private async Task ExportDataToCloudJob()
		{
			while (DB.Job != null && Data.CloudExportState != DbLoggerAndCloudData.CloudStates.Idle && !cancellationTokenSource_Cloud.Token.IsCancellationRequested)
			{
				await Helper.Delay(TimeSpan.FromSeconds(1), cancellationTokenSource_Cloud.Token);
			}
			if (DB.Job != null && !cancellationTokenSource_Cloud.Token.IsCancellationRequested)
			{
				await ExportDataToCloud(DB.Job.Identifier, cancellationTokenSource_Cloud.Token);
			}
		}

		/// <summary>
		/// The outer loop keeps trying to start an export until the service reports Completed or
		/// the token is cancelled. The inner loop polls the state once a second. While the state
		/// stays Exporting, the export counts as running: Exporting without warnings, Warning with
		/// them. Completed ends both loops. Any other state sets Error and ends the inner loop,
		/// so the outer loop starts a new export after one second.
		/// </summary>
		private async Task ExportDataToCloud(string jobName, CancellationToken cancellationToken)
		{
			Debug.WriteLine(Readings.CommonMessageTable[034] + jobName);
			logger.Info(Readings.CommonMessageTable[034] + jobName);
			// The password fields are cleared so that values from an earlier export are not shown
			// for this one.
			Data.CloudOJP = "";
			Data.CloudOJPLink = "";

			// Seeded with Exporting so the outer loop runs at least once unless the token is
			// already cancelled.
			ShortResponse response = new() { ExportState = CloudServiceClient.Enums.ExportStates.Exporting };
			while (response.ExportState != CloudServiceClient.Enums.ExportStates.Completed && !cancellationToken.IsCancellationRequested)
			{
				if (CloudExport.Data.InternetConnection)
				{
					response = await CloudExport.StartExportAsync(jobName);
					if (response.ExportState == CloudServiceClient.Enums.ExportStates.Error)
					{
						Data.CloudExportState = DbLoggerAndCloudData.CloudStates.Error;
						multiPumpControl.LogMsg(Readings.CommonMessageTable[040], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Error, true);
					}
					// Reset on each start attempt and then replaced by the last poll's warnings,
					// so a warning is logged only when it was absent from the poll just before.
					// Example: polls with {A}, {A,B}, {B}, {A} log A, then B, nothing, then A
					// again.
					List<string> previousWarnings = new();
					while (response.ExportState == CloudServiceClient.Enums.ExportStates.Exporting
					&& !cancellationToken.IsCancellationRequested)
					{
						await Helper.Delay(TimeSpan.FromSeconds(1), cancellationToken);

						// Sends the job's start, last and previous record times along with the
						// database's current time, so the service can compare them against its own
						// export state.
						response = await CloudExport.GetExportState(jobName, DB.Job!.StartDateTime, DB.Job.LastRecordTime, DB.Job.PreviousRecordTime,
							DB.DateTimeNow(), 30);

						if (response.ExportState == CloudServiceClient.Enums.ExportStates.Exporting)
						{
							Data.CloudOJP = response.OneJobPassword;
							Data.CloudOJPLink = response.OneJobPasswordLink;

							if (CloudExport.Data.InternetConnection)
							{
								if (response.Warnings.Count == 0)
								{
									Data.CloudExportState = DbLoggerAndCloudData.CloudStates.Exporting;
									multiPumpControl.LogMsg(Readings.CommonMessageTable[036], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Warning, false);
									multiPumpControl.LogMsg(Readings.CommonMessageTable[040], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Error, false);
								}
								else
								{
									Data.CloudExportState = DbLoggerAndCloudData.CloudStates.Warning;
									foreach (string warning in response.Warnings)
									{
										if (!previousWarnings.Contains(warning)) // to avoid repat the same warnings in log
											logger.Warn(Readings.CommonMessageTable[042] + warning);
									}
									multiPumpControl.LogMsg(Readings.CommonMessageTable[036], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Warning, true);
								}
							}
							else
							{
								Data.CloudExportState = DbLoggerAndCloudData.CloudStates.Error;
								multiPumpControl.LogMsg(Readings.CommonMessageTable[013], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Error, true);
								multiPumpControl.LogMsg(Readings.CommonMessageTable[040], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Error, true);
							}
							previousWarnings = response.Warnings;
						}
						else if (response.ExportState == CloudServiceClient.Enums.ExportStates.Completed)
						{
							Data.CloudExportState = DbLoggerAndCloudData.CloudStates.Idle;
						}
						else
						{
							Data.CloudExportState = DbLoggerAndCloudData.CloudStates.Error;
							multiPumpControl.LogMsg(Readings.CommonMessageTable[040], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Error, true);
						}
					}
				}
				else
				{
					Data.CloudExportState = DbLoggerAndCloudData.CloudStates.Error;
					multiPumpControl.LogMsg(Readings.CommonMessageTable[040], DiagMessageModel.MessageSources.CloudExport, DiagMessageModel.MessageType.Error, true);

					// Without internet, the next start attempt waits 10 seconds here plus the
					// 1-second wait below.
					await Helper.Delay(TimeSpan.FromSeconds(10), cancellationToken); // Do not allow to start exporting immediatilly
				}

				// Adds a one-second pause between outer attempts unless the export has reached
				// Idle.
				if (Data.CloudExportState != DbLoggerAndCloudData.CloudStates.Idle)
				{
					await Helper.Delay(TimeSpan.FromSeconds(1), cancellationToken);
				}
			}

			// Set to Idle on every exit, success or cancellation, which releases the wait in a
			// later ExportDataToCloudJob.
			Data.CloudExportState = DbLoggerAndCloudData.CloudStates.Idle;
			logger.Info(Readings.CommonMessageTable[043] + jobName);
			Debug.WriteLine(Readings.CommonMessageTable[043] + jobName);
		}

		/// <summary>
		/// Acts only while the state is Exporting; in Warning or Error the call does nothing. With
		/// cancelExport, the service is asked to cancel the job in a fire-and-forget task.
		/// </summary>
		public void StopExportingToCloud(bool cancelExport = false)
		{
			if (Data.CloudExportState == DbLoggerAndCloudData.CloudStates.Exporting)
			{
				cancellationTokenSource_Cloud?.Cancel();
				if (cancelExport && DB.Job != null)
				{
					_ = Task.Factory.StartNew(async () =>
					{
						await CloudExport.Cancel(DB.Job.Identifier);
					});
				}
			}
		}

		/// <summary>
		/// Acts only when DBState2 is Idle. The previous loop's source is cancelled before the
		/// field is replaced, so at most one loop keeps a live token.
		/// </summary>
		public void StartPumpDataJob()
		{
			if (Data.DBState2 == DbLoggerAndCloudData.DBStates.Idle)
			{
				cancellationTokenSource_PumpData?.Cancel();
				cancellationTokenSource_PumpData = new CancellationTokenSource();
				new Task(LogPumpDataJob, cancellationTokenSource_PumpData.Token).Start();
			}
		}

		/// <summary>
		/// Wraps LogPumpData in an Action so it can be started with the Task constructor.
		/// </summary>
		private async void LogPumpDataJob()
		{
			await LogPumpData(Readings.EmptyString);
		}

		/// <summary>
		/// Every 10 seconds, it checks whether the devices still match the current pump job. A
		/// mismatch stops the job and builds a new one from the devices now present. While a job
		/// exists, channel values are refreshed every pass and a row is inserted once per recording
		/// period.
		/// </summary>
		private async Task LogPumpData(string jobName = "")
		{
			// Starts false, so the first job is created only after the first 10-second check finds
			// enabled devices with a UnitUID that are not yet marked.
			bool lostSync = false;
			DateTime lastSyncCheck = DateTime.UtcNow;
			// Equal to DateTime.MinValue, so the first row of a new job is written at once. After
			// that, rows follow at about the recording period, rounded up to the one-second loop
			// pace; with a period of 60, about every 61 seconds.
			DateTime lastPumpDataRecord = new();
			JobModel? job = null;
			while (!cancellationTokenSource_PumpData!.Token.IsCancellationRequested)
			{
				if (Settings.LogPumpDataToDb)
				{
					if (DateTime.UtcNow > lastSyncCheck.AddSeconds(10))
					{
						lastSyncCheck = DateTime.UtcNow;
						if (CheckConnectionConfig())
						{
							lostSync = true;
							if (job != null) // if pumps were connected we should stop the current job and create a new one
							{
								// Stops with cancelExport false, so any running pump export is
								// cancelled only when StartExportingToCloud2 starts the next one.
								StopPumpDataJob();
								await Helper.Delay(TimeSpan.FromSeconds(1), cancellationTokenSource_PumpData.Token);
							}
						}
					}
					if (lostSync)
					{
						lostSync = false;
						job = CreatePumpJob(jobName);
						if (job != null)
						{
							logger.Info($"{Readings.CommonMessageTable[047]}{jobName}{Readings.CommonMessageTable[035]}{job.Units.Count}");
							// Rows go to DB2 only; a failed insert sets job to null so the next
							// device change retries.
							if (InsertNewJob(DB2, job))
							{
								Data.DBState2 = DbLoggerAndCloudData.DBStates.WritingToDB;
								multiPumpControl.LogMsg(Readings.CommonMessageTable[021], DiagMessageModel.MessageSources.DBDataLogger2, DiagMessageModel.MessageType.Error, false);
								if (Settings.ExportPumpData)
									StartExportingToCloud2();
							}
							else
							{
								Data.DBState2 = DbLoggerAndCloudData.DBStates.Error;
								multiPumpControl.LogMsg(Readings.CommonMessageTable[021], DiagMessageModel.MessageSources.DBDataLogger2, DiagMessageModel.MessageType.Error, true);
								logger.Info(Readings.CommonMessageTable[048]);
								job = null;
							}
						}
					}
					if (job != null)
					{
						// Runs every pass, so the job's channel values are refreshed each second
						// even though InsertData is called only once per period.
						UpdateDbJob2Data();
						if (DateTime.UtcNow > lastPumpDataRecord.AddSeconds(Settings.PumpDataRecordingPeriod) || lastPumpDataRecord == DateTime.MinValue)
						{
							lastPumpDataRecord = DateTime.UtcNow;
							if (DB2.InsertData())
							{
								Data.DBState2 = DbLoggerAndCloudData.DBStates.WritingToDB;
								multiPumpControl.LogMsg(Readings.CommonMessageTable[022], DiagMessageModel.MessageSources.DBDataLogger2, DiagMessageModel.MessageType.Error, false);
							}
							else
							{
								Data.DBState2 = DbLoggerAndCloudData.DBStates.Error;
								multiPumpControl.LogMsg(Readings.CommonMessageTable[022], DiagMessageModel.MessageSources.DBDataLogger2, DiagMessageModel.MessageType.Error, true);
								logger.Error(Readings.CommonMessageTable[049] + jobName + Readings.CommonMessageTable[018]);
							}
						}
						DB2.UpdateJobProperties();
					}
					else
					{
						// With no job, the loop waits 10 seconds here plus 1 second below, about
						// 11 seconds per pass.
						await Helper.Delay(TimeSpan.FromSeconds(10), cancellationTokenSource_PumpData.Token);
					}
				}
				else
				{
					// When logging is switched off, an active job is stopped once and the loop
					// keeps idling every second. After logging is re-enabled, a new job is created
					// at the next 10-second check.
					if (job != null)
					{
						StopPumpDataJob();
						await Helper.Delay(TimeSpan.FromSeconds(1), cancellationTokenSource_PumpData.Token);
						job = null;
					}
				}
				await Helper.Delay(TimeSpan.FromSeconds(1), cancellationTokenSource_PumpData.Token);
			}
		}

		/// <summary>
		/// Returns true when the enabled devices no longer match the pump job. That is the case
		/// when a device marked as exported has lost its UnitUID, or when a device has a UnitUID
		/// but is not marked, unless an earlier device already uses that UnitUID. Disabled devices
		/// are skipped. Example: A (UID X, marked) and B (UID X, unmarked) give false, because B
		/// duplicates A.
		/// </summary>
		private bool CheckConnectionConfig()
		{
			for (int i = 0; i < multiPumpControl.Devices.Length; i++)
			{
				Device device = multiPumpControl.Devices[i];
				if (device.DeviceSettings.Enabled)
				{
					if (device.DeviceData.ExportingToCloud) // exported devices without UnitUID
					{
						if (string.IsNullOrWhiteSpace(device.DeviceData.UnitUID))
							return true;
						continue;
					}
					if (!string.IsNullOrWhiteSpace(device.DeviceData.UnitUID)) // not exported devices with UnitUID
					{
						if (i > 0)
						{
							bool found = false;
							for (int j = 0; j < i; j++)
							{
								if (multiPumpControl.Devices[j].DeviceData.UnitUID == device.DeviceData.UnitUID)
								{
									found = true;
									break;
								}
							}
							if (found)
								continue;
						}
						return true;
					}
				}
			}
			return false;
		}

		public void StartExportingToCloud2()
		{
			// Any earlier pump export is cancelled before the checks, so a refused start still
			// leaves no old export running.
			cancellationTokenSource_PumpDataCloud?.Cancel();
			
			if (CloudExport2.Data.IsAvaillable && Data.DBState2 == DbLoggerAndCloudData.DBStates.WritingToDB)
			{
				cancellationTokenSource_PumpDataCloud = new CancellationTokenSource();
				_ = Task.Factory.StartNew(ExportDataToCloud2Job, cancellationTokenSource_PumpDataCloud.Token);
			}
			else
			{
				logger.Error($"{Readings.CommonMessageTable[050]}{DB2.Job == null}" +
					$"{Readings.CommonMessageTable[051]}{Data.CloudExportState2}{Readings.CommonMessageTable[052]}{Data.DBState2}");
			}
		}

		/// <summary>
		/// Waits once a second until CloudExportState2 is Idle, then exports the current pump job
		/// by its Identifier.
		/// </summary>
		private async Task ExportDataToCloud2Job()
		{
			while (DB2.Job != null && Data.CloudExportState2 != DbLoggerAndCloudData.CloudStates.Idle && !cancellationTokenSource_PumpDataCloud.Token.IsCancellationRequested)
			{
				Debug.WriteLine(Readings.CommonMessageTable[038]);
				await Helper.Delay(TimeSpan.FromSeconds(1), cancellationTokenSource_PumpDataCloud.Token);
			}
			if (DB2.Job != null && !cancellationTokenSource_PumpDataCloud.Token.IsCancellationRequested)
			{
				await ExportDataToCloud2(DB2.Job.Identifier, cancellationTokenSource_PumpDataCloud.Token);
			}
		}

		/// <summary>
		/// Follows the same start, poll and retry rules as ExportDataToCloud, using CloudExport2,
		/// DB2 and CloudExportState2, without storing the password fields.
		/// </summary>
		private async Task ExportDataToCloud2(string jobName, CancellationToken cancellationToken)
		{
			Debug.WriteLine(Readings.CommonMessageTable[053] + jobName);
			logger.Info(Readings.CommonMessageTable[053] + jobName);
			ShortResponse response = new() { ExportState = CloudServiceClient.Enums.ExportStates.Exporting };
			while (response.ExportState != CloudServiceClient.Enums.ExportStates.Completed && !cancellationToken.IsCancellationRequested)
			{
				if (CloudExport2.Data.InternetConnection)
				{
					response = await CloudExport2.StartExportAsync(jobName);
					if (response.ExportState == CloudServiceClient.Enums.ExportStates.Error)
					{
						Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.Error;
						multiPumpControl.LogMsg(Readings.CommonMessageTable[060], DiagMessageModel.MessageSources.CloudExport2, DiagMessageModel.MessageType.Error, true);
					}
					List<string> previousWarnings = new();
					while (response.ExportState == CloudServiceClient.Enums.ExportStates.Exporting
						&& !cancellationToken.IsCancellationRequested)
					{
						await Helper.Delay(TimeSpan.FromSeconds(1), cancellationToken);
						response = await CloudExport2.GetExportState(jobName, DB2.Job!.StartDateTime, DB2.Job.LastRecordTime, DB2.Job.PreviousRecordTime,
								DB2.DateTimeNow(), 30);
						if (response.ExportState == CloudServiceClient.Enums.ExportStates.Exporting)
						{
							if (CloudExport2.Data.InternetConnection)
							{
								if (response.Warnings.Count == 0)
								{
									Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.Exporting;
									multiPumpControl.LogMsg(Readings.CommonMessageTable[056], DiagMessageModel.MessageSources.CloudExport2, DiagMessageModel.MessageType.Warning, false);
									multiPumpControl.LogMsg(Readings.CommonMessageTable[060], DiagMessageModel.MessageSources.CloudExport2, DiagMessageModel.MessageType.Error, false);
								}
								else
								{
									Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.Warning;
									foreach (string warning in response.Warnings)
									{
										if (!previousWarnings.Contains(warning)) // avoid the same warnings in log
											logger.Warn(Readings.CommonMessageTable[042] + warning);
									}
									multiPumpControl.LogMsg(Readings.CommonMessageTable[056], DiagMessageModel.MessageSources.CloudExport2, DiagMessageModel.MessageType.Warning, true);
								}
							}
							else
							{
								Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.Error;
								multiPumpControl.LogMsg(Readings.CommonMessageTable[013], DiagMessageModel.MessageSources.CloudExport2, DiagMessageModel.MessageType.Error, true);
								multiPumpControl.LogMsg(Readings.CommonMessageTable[060], DiagMessageModel.MessageSources.CloudExport2, DiagMessageModel.MessageType.Error, true);
							}
							previousWarnings = response.Warnings;
						}
						else if (response.ExportState == CloudServiceClient.Enums.ExportStates.Completed)
						{
							Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.Idle;
						}
						else
						{
							Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.Error;
							multiPumpControl.LogMsg(Readings.CommonMessageTable[060], DiagMessageModel.MessageSources.CloudExport2, DiagMessageModel.MessageType.Error, true);
						}
					}
				}
				else
				{
					Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.Error;
					multiPumpControl.LogMsg(Readings.CommonMessageTable[060], DiagMessageModel.MessageSources.CloudExport2, DiagMessageModel.MessageType.Error, true);

					await Helper.Delay(TimeSpan.FromSeconds(10), cancellationToken); // Do not allow to start exporting immediatilly
				}

				if (Data.CloudExportState2 != DbLoggerAndCloudData.CloudStates.Idle)
				{
					await Helper.Delay(TimeSpan.FromSeconds(1), cancellationToken);
				}
			}

			// Set to Idle on every exit, which releases ExportDataToCloud2Job for the next pump
			// job.
			Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.Idle;
			logger.Info(Readings.CommonMessageTable[061] + jobName);
			Debug.WriteLine(Readings.CommonMessageTable[061] + jobName);
		}

		/// <summary>
		/// Acts only while CloudExportState2 is Exporting; with cancelExport, the service is asked
		/// to cancel the pump job in a fire-and-forget task.
		/// </summary>
		public void StopExportingToCloud2(bool cancelExport = false)
		{
			if (Data.CloudExportState2 == DbLoggerAndCloudData.CloudStates.Exporting)
			{
				cancellationTokenSource_PumpDataCloud?.Cancel();
				if (cancelExport && DB2.Job != null)
				{
					_ = Task.Factory.StartNew(async () =>
					{
						await CloudExport2.Cancel(DB2.Job.Identifier);
					});
				}
			}
		}

		/// <summary>
		/// Returns both pump states to Idle and clears the export mark on every device. This makes
		/// the next CheckConnectionConfig treat any device with a UnitUID as new, and leaves
		/// UpdateDbJob2Data with no units to fill.
		/// </summary>
		private void StopPumpDataJob(bool cancelExport = false)
		{
			if (cancelExport)
			{
				cancellationTokenSource_PumpDataCloud?.Cancel();
			}
			DB2.StopJob();
			Data.DBState2 = DbLoggerAndCloudData.DBStates.Idle;
			Data.CloudExportState2 = DbLoggerAndCloudData.CloudStates.Idle;

			// These marks are what CheckConnectionConfig and UpdateDbJob2Data use to match devices
			// to units, so they must be reset together with the job.
			foreach (var device in multiPumpControl.Devices) // mark all devices as disconnected
			{
				device.DeviceData.ExportingToCloud = false;
			}
		}

		/// <summary>
		/// Adds one unit per enabled device with a non-blank UnitUID. Unit numbers run from 1
		/// without gaps, while names use the device position plus one. A device whose UnitUID is
		/// already used is logged and skipped. Example: devices 0 (UID X), 1 (disabled) and 2 (UID
		/// Y) give units 1 and 2, named with 1 and 3. Returns null when no unit qualifies.
		/// </summary>
		private JobModel? CreatePumpJob(string jobName = "")
		{
			List<UnitModel> units = new();

			int unitNumber = 1;
			for (int i = 0; i < multiPumpControl.Devices.Length; i++)
			{
				Device d = multiPumpControl.Devices[i];
				if (d.DeviceSettings.Enabled && !string.IsNullOrWhiteSpace(d.DeviceData.UnitUID))
				{
					if (units.Exists(u => u.UID == d.DeviceData.UnitUID))
					{
						logger.Warn($"{Readings.CommonMessageTable[064]}{d.DeviceData.UnitNameOrDefault}{Readings.CommonMessageTable[065]}{d.DeviceData.UnitUID}{Readings.CommonMessageTable[037]}");
						continue;
					}

					units.Add(new
					(
						unitNumber++,
						$"{Readings.CommonMessageTable[066]}{i + 1}",
						Readings.EmptyString,
						d.DeviceData.UnitNameOrDefault ?? Readings.EmptyString,
						$"{Readings.CommonMessageTable[067]}{d.DeviceData.UnitNameOrDefault}{Readings.CommonMessageTable[068]}",
						Readings.EmptyString,
						d.DeviceData.UnitUID,
						ConvertToDbLoggerChannelList(d.DasChannels)
					));
					// The mark records that this device was given a unit, so later passes can map
					// it back to that unit.
					d.DeviceData.ExportingToCloud = true;
				}
				else
				{
					d.DeviceData.ExportingToCloud = false;
				}
			}
			if (units.Count > 0)
			{
				JobModel job = new JobModel($"{Readings.CommonMessageTable[069]}{DateTime.Now.ToString()}", JobModel.JobTypes.Pump, units);
				// Records how many units the job was created with.
				job.ConnectedUnits = job.Units.Count;
				if (!string.IsNullOrEmpty(jobName))
					job.Name = jobName;
				return job;
			}
			else
				return null;
		}

		/// <summary>
		/// Assigns unit indexes by walking the devices in order and counting only marked ones,
		/// matching the order in which CreatePumpJob added units. Example: with devices 0 and 2
		/// marked, device 0 fills unit 0 and device 2 fills unit 1.
		/// </summary>
		private void UpdateDbJob2Data()
		{
			// update pump data in the database
			int unitNum = 0;
			foreach (var device in multiPumpControl.Devices)
			{
				if (device.DeviceData.ExportingToCloud)
				{
					UpdateDasuChannelData(device, unitNum);
					unitNum++;
				}
			}
		}

		/// <summary>
		/// A connected device's values are copied by position; a disconnected one has every channel
		/// set to 0 rather than keeping its previous values.
		/// </summary>
		private void UpdateDasuChannelData(Device device, int unitNum)
		{
			if (device.DeviceData.Connected)
			{
				var data = device.GetDasChannelsData();
				// update data in the database
				for (int i = 0; i < DB2.Job!.Units[unitNum].Channels.Count; i++)
				{
					DB2.Job!.Units[unitNum].Channels[i].Value = data[i];
				}
			}
			else
			{
				// update data in the database
				for (int i = 0; i < DB2.Job!.Units[unitNum].Channels.Count; i++)
				{
					DB2.Job!.Units[unitNum].Channels[i].Value = 0;
				}
			}
		}

		/// <summary>
		/// Writes latitude, longitude and accuracy with a dot as the decimal separator, so a
		/// culture that formats 48,1 stores 48.1. The values are written when no accuracy is stored
		/// yet, when the stored one cannot be parsed or is 0, or when the new accuracy is smaller.
		/// Example: stored 12.5, new 8 updates; new 20 is ignored.
		/// </summary>
		public void UpdateLocation(DB db, double Latitude, double Longitude, double accuracy)
		{
			if (db?.Job != null)
			{
				List<JobPropertyModel> properties = new();
				properties.Add(new JobPropertyModel()
				{
					PropertyName = JobPropertyModel.POSITION_LATITUDE,
					PropertyValue = Latitude.ToString().Replace(",", "."),
					PropertyKey = JobPropertyModel.POSITION_LATITUDE,
					ModificationDateTimeUTC = DateTime.UtcNow
				});
				properties.Add(new JobPropertyModel()
				{
					PropertyName = JobPropertyModel.POSITION_LONGITUDE,
					PropertyValue = Longitude.ToString().Replace(",", "."),
					PropertyKey = JobPropertyModel.POSITION_LONGITUDE,
					ModificationDateTimeUTC = DateTime.UtcNow
				});
				properties.Add(new JobPropertyModel()
				{
					PropertyName = JobPropertyModel.POSITION_ACCURACY,
					PropertyValue = accuracy.ToString().Replace(",", "."),
					PropertyKey = JobPropertyModel.POSITION_ACCURACY,
					ModificationDateTimeUTC = DateTime.UtcNow
				});

				int index = db.Job.JobProperties.FindIndex(x => x.PropertyName == JobPropertyModel.POSITION_ACCURACY);
				if (index == -1)
					AddOrUpdateProperties(db, properties);
				else
				{
					double dbAccuracy = 0;
					if (Helper.TryConvertToDouble(db.Job.JobProperties[index].PropertyValue, out double DbValue))
					{
						dbAccuracy = DbValue;
					}
					if (accuracy < dbAccuracy || dbAccuracy == 0)
					{
						AddOrUpdateProperties(db, properties);
					}
				}
			}
		}

		/// <summary>
		/// Matches properties by PropertyName and replaces or appends them in the job's in-memory
		/// list. It does nothing when the job or its property list is null.
		/// </summary>
		public void AddOrUpdateProperties(DB db, List<JobPropertyModel> properties)
		{
			if (db.Job != null)
			{
				if (db.Job.JobProperties != null)
				{
					foreach (var prop in properties)
					{
						int index = db.Job.JobProperties.FindIndex(x => x.PropertyName == prop.PropertyName);
						if (index == -1)
							db.Job.JobProperties.Add(prop);
						else
						{
							db.Job.JobProperties[index] = prop;
						}
					}
				}
			}
		}
	}
}
