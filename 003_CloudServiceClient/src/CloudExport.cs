/*
 * Tracks the state of a cloud export service in the shared Data object. Init checks internet
 * connectivity, treats the service as installed when export info comes back, loads database usage
 * and starts a one-second timer. The timer then refreshes database usage about once a minute and
 * connectivity about every ten seconds, writing to the same Data object. StartExportAsync,
 * GetExportState and Cancel wrap the api client's export calls. They catch and log exceptions and
 * report outcomes as ShortResponse values carrying an ExportState, errors, warnings and progress.
 */
using CloudServiceClient.Enums;
using CloudServiceClient.Messages.Responses;
using CloudServiceClient.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace CloudServiceClient
{
    public class CloudExport
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These percentages are compared with UsedSpaceInPercent using a strict greater-than, so
        /// exactly 90.0 does not yet raise a warning.
        /// </summary>
        private double WARNING_LEVEL = 90;
        private double ERROR_LEVEL = 98;

        private readonly DmsCloudServiceClient apiClient = null;

        public Data Data { get; set; } = new Data();

        /// <summary>
        /// Once Init starts it, the timer fires every 1000 ms and raises Elapsed on a thread-pool
        /// thread.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(1000);

        /// <summary>
        /// Set at construction, so the first timer-driven database refresh comes at the next minute
        /// boundary or within one minute.
        /// </summary>
        private DateTime lastDbInfoCheck = DateTime.Now;

        /// <summary>
        /// Only subscribes the handler; the timer stays stopped until Init finds the service
        /// installed with checkingDbInfo true.
        /// </summary>
        public CloudExport(DmsCloudServiceClient apiClient)
        {
            this.apiClient = apiClient;
            timer.Elapsed += CheckDBSizeTimer_Elapsed;
        }

        public async Task Init(bool checkingDbInfo = true)
        {
            try
            {
                Data.InternetConnection = InternetConnection.IsAvaillable();

                // The service counts as installed only when the export-info call returns a
                // non-null object. An exception goes to the catch, which also sets it false.
                Data.ServiceIsInstalled = await apiClient.GetExportInfo() != null;

                if (Data.ServiceIsInstalled)
                    await GetDatabaseInfo();
                // Both operands are plain bools, so & gives the same result as &&. Checking
                // Enabled first means repeated Init calls leave a running timer as it is.
                if (Data.ServiceIsInstalled & checkingDbInfo)
                {
					if (!timer.Enabled)
						timer.Start();
                }
            }
            catch (Exception ex)
            {
                Data.ServiceIsInstalled = false;
                logger.Error(ex, "CloudInit error");
            }
        }

        private void CheckDBSizeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var now = DateTime.Now;
            // Example: if the last check was 10:00:30, a tick at 10:01:00 has a new minute and
            // refreshes, and the next refresh comes at 10:02:00. The elapsed-time test covers a
            // tick that lands on the same minute number an hour or more later.
            if (now.Minute != lastDbInfoCheck.Minute || (now - lastDbInfoCheck).TotalMinutes >= 1)
            {
                lastDbInfoCheck = now;
                System.Diagnostics.Debug.WriteLine("Get DB Info");
                // Wait blocks the timer thread until the fetch finishes, and the timer keeps
                // firing meanwhile. GetDatabaseInfo catches its own exceptions and returns null.
                this.GetDatabaseInfo().Wait();
            }
            // Ticks are not aligned to whole seconds and this reads the clock again, so the
            // connectivity check runs roughly, not exactly, every ten seconds.
            if (DateTime.Now.Second % 10 == 0)
            {
                System.Diagnostics.Debug.WriteLine("Check Internet Connection");
                Data.InternetConnection = InternetConnection.IsAvaillable();
            }
        }

        /// <summary>
        /// Returns the raw response, or null on exception. A null response or an exception leaves
        /// Data unchanged.
        /// </summary>
        public async Task<DatabaseInfoResponse> GetDatabaseInfo()
        {
            try
            {
                var response = await apiClient.GetDatabaseInfo();
                if (response != null)
                {
                    Data.UsedSpaceMB = response.SizeMb;
                    // Converts the limit at 1000 MB per GB. Example: SizeMb 4500 and LimitGb 5
                    // give 5000 MB and 90.0 percent, which sets neither flag.
                    Data.MaxSpaceMB = response.LimitGb * 1000;
                    Data.UsedSpaceInPercent = Math.Round(Data.UsedSpaceMB / Data.MaxSpaceMB * 100, 1);
                    Data.FreeSpaceWarning = Data.UsedSpaceInPercent > WARNING_LEVEL;
                    Data.FreeSpaceError = Data.UsedSpaceInPercent > ERROR_LEVEL;
                }
                return response;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GetDatabaseInfo");
                return null;
            }
        }

        /// <summary>
        /// Turns the api client's sequence into a list. It returns null both for a null result and
        /// after a logged exception.
        /// </summary>
        public async Task<List<JobResponse>> GetJobsWithStatuses()
        {
            try
            {
                var jobsInfo = await apiClient.GetJobsWithStatuses();
                if (jobsInfo == null)
                {
                    return null;
                }
                return jobsInfo.ToList();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GetJobsWithStatuses");
                return null;
            }
        }

        public async Task<ShortResponse> StartExportAsync(string jobIdentifier)
        {
            ShortResponse result = new ShortResponse();
            try
            {
                if (string.IsNullOrWhiteSpace(jobIdentifier))
                {
                    result.ExportState = ExportStates.Error;
                    return result;
                }

                var exportInfo = await apiClient.GetExportInfo();
                // Only a non-null ExportId is treated as an active export. A job already listed in
                // it is reported as Exporting without a second start request.
                if (exportInfo?.ExportId != null)
                {
                    if (exportInfo?.Jobs?.ContainsKey(jobIdentifier) == true)
                    {
                        System.Diagnostics.Debug.WriteLine($"Job is already exporting");
                        result.ExportState = ExportStates.Exporting;
                        return result;
                    }
                }

                var exportJobToStart = await apiClient.StartExport(new string[] { jobIdentifier });
                if (exportJobToStart != null)
                {
                    if (exportJobToStart.IsSuccessful)
                    {
                        if (exportJobToStart.ExportResponse != null)
                        {
                            // Password fields are copied only when the response lists the job.
                            // Otherwise the result is still Exporting, with those fields unset.
                            if (exportJobToStart.ExportResponse.Jobs?.ContainsKey(jobIdentifier) == true)
                            {
                                result.OneJobPassword = exportJobToStart?.ExportResponse?.Jobs[jobIdentifier].OneJobPassword;
                                result.OneJobPasswordLink = exportJobToStart?.ExportResponse?.Jobs[jobIdentifier].OneJobPasswordLink;
                            }
                            result.ExportState = ExportStates.Exporting;
                            return result;
                        }
                    }
                    else
                    {
                        if (exportJobToStart.ErrorResponse != null)
                        {
                            // Replaces the error list with the server's messages. With no
                            // ErrorResponse, the method falls through to Error with no messages
                            // added.
                            result.Errors = exportJobToStart.ErrorResponse.Messages.ToList();
                        }
                    }
                }
                // Reached when the start result is null, unsuccessful with or without errors, or
                // successful without an ExportResponse.
                result.ExportState = ExportStates.Error;
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "StartExport");
                // The exception message is added to whatever errors the result already holds.
                result.Errors.Add(ex.Message);
                result.ExportState = ExportStates.Error;
                return result;
            }
        }

        /// <summary>
        /// Default DateTime values and nulls mean "not supplied". Progress needs startTime,
        /// lastRecordTimeStamp and previousRecordTimeStamp; the stall check also needs dateTimeNow.
        /// maxDelaySec is the stall threshold in seconds.
        /// </summary>
        public async Task<ShortResponse> GetExportState(string jobIdentifier, DateTime startTime = new DateTime(), DateTime lastRecordTimeStamp = new DateTime(), DateTime? previousRecordTimeStamp = null, DateTime? dateTimeNow = null, int maxDelaySec = 30)
        {
            ShortResponse result = new ShortResponse();
            try
            {
                // Only null is rejected here, so unlike StartExportAsync a blank identifier still
                // goes to the service.
                if (jobIdentifier == null)
                {
                    result.ExportState = ExportStates.Error;
                    return result;
                }
				var exportInfo = await apiClient.GetExportInfo();
                // With an active export, the job's status inside it decides the state. Without
                // one, a direct job lookup can only report Completed, and anything else ends as
                // Error.
                if (exportInfo?.ExportId != null)
                {
                    var jobInfo = exportInfo.Jobs;
                    if (jobInfo?.ContainsKey(jobIdentifier) == true)
                    {
                        var status = jobInfo[jobIdentifier];

                        result.OneJobPassword = status.OneJobPassword;
                        result.OneJobPasswordLink = status.OneJobPasswordLink;
                        // Errors take precedence over completion. The state is Error even when no
                        // matching messages are found.
                        if (status.HasErrors)
                        {
							var exportErrors = await apiClient.GetExportErrors();
							if (exportErrors != null && exportErrors.ContainsKey(jobIdentifier))
							{
								var errorSet = exportErrors[jobIdentifier];
								if (errorSet.Count > 0)
								{
									for (int i = 0; i < errorSet.Count; i++)
									{
										result.Errors.Add(errorSet[i].ErrorMessage);
									}
								}
							}
							result.ExportState = ExportStates.Error;
							return result;
                        }
                        if (status.IsCompleted)
                        {
                            result.ExportState = ExportStates.Completed;
                            return result;
                        }

                        if (startTime != default &&
                            lastRecordTimeStamp != default &&
                            previousRecordTimeStamp != null)
                        {
                            // Progress is computed only when the newest record is later than the
                            // start time, which keeps elapsedSec positive.
                            if (lastRecordTimeStamp > startTime)
                            {
                                double total = status.Units.Count;
                                double elapsedSec = (lastRecordTimeStamp - startTime).TotalSeconds;
                                if (total > 0 && elapsedSec > 0)
                                {
                                    double elapsedSecSum = 0;
                                    foreach (var unit in status.Units)
                                    {
                                        var unitDetail = unit.Value;
                                        if (unitDetail != null)
                                        {
                                            if (unitDetail.LastProcessed != null)
                                            {
                                                elapsedSecSum += (unitDetail.LastProcessed - startTime).Value.TotalSeconds;
                                            }
                                        }
                                    }
                                    // Averages each unit's seconds from startTime to its
                                    // LastProcessed and divides by the span to
                                    // lastRecordTimeStamp. Example: a 100 s span with units at 100
                                    // s and 50 s gives 150 / 2 / 100 * 100 = 75.0. Units with no
                                    // detail or no LastProcessed still count in total but add 0.
                                    result.Progress = Math.Round(elapsedSecSum / total / elapsedSec * 100, 1);
                                }
                            }
                        }

                        // Set when at least one unit looks stalled; only then are per-unit
                        // warnings gathered.
                        bool nextJobExists = false;

                        if (startTime != default &&
                            lastRecordTimeStamp != default &&
                            previousRecordTimeStamp != null &&
                            dateTimeNow != null)
                        {
                            foreach (var unit in status.Units)
                            {
                                var unitDetail = unit.Value;
                                if (unitDetail != null)
                                {
                                    if (unitDetail.LastProcessed != null)
                                    {
                                        var lastProcessed = (DateTime)unitDetail.LastProcessed;
                                        // A unit counts as lagging when its last record is more
                                        // than 10 ms older than the newest record timestamp.
                                        if (lastProcessed.AddMilliseconds(10) < lastRecordTimeStamp) // Delay
                                        {
                                            // A lagging unit is stalled when its last record is
                                            // more than maxDelaySec older than
                                            // previousRecordTimeStamp. Example with 30: previous
                                            // at 12:05:00 and unit at 12:04:00 gives 60 > 30.
                                            if ((previousRecordTimeStamp - lastProcessed)?.TotalSeconds > maxDelaySec)
                                            {
                                                nextJobExists = true;
                                            }
                                        }
                                        else // No delay
                                        {
                                            if ((dateTimeNow - lastRecordTimeStamp)?.TotalSeconds > maxDelaySec)
                                            {
                                                if ((lastRecordTimeStamp - lastProcessed).TotalSeconds > maxDelaySec)
                                                {
                                                    nextJobExists = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (nextJobExists)
                            {
                                // Warns for every unit whose last record is more than maxDelaySec
                                // older than dateTimeNow, not just the units that set the flag.
                                foreach (var unit in status.Units)
                                {
                                    var unitDetail = unit.Value;
                                    if (unitDetail != null)
                                    {
                                        if (unitDetail.LastProcessed != null)
                                        {
                                            var lastProcessed = (DateTime)unitDetail.LastProcessed;
                                            if ((dateTimeNow - lastProcessed)?.TotalSeconds > maxDelaySec)
                                            {
                                                result.Warnings.Add($"{unit.Key}. LastExportedRecord: {unitDetail.LastProcessed}");
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // A listed job that has no errors and is not completed is reported as
                        // Exporting, whatever its progress or warnings.
                        result.ExportState = ExportStates.Exporting;
                        return result;
                    }
                }
                else
                {
                    var jobInfo = await apiClient.GetJobByIdentifierWithStatuses(jobIdentifier);
                    if (jobInfo != null)
                    {
                        if (jobInfo.IsCompleted == true)
                        {
                            result.ExportState = ExportStates.Completed;
                            return result;
                        }
                    }
                }
                // Reached when the active export does not list the job, or when the fallback
                // lookup returns null or an incomplete job.
                result.ExportState = ExportStates.Error;
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GetExportState");
                result.ExportState = ExportStates.Error;
                result.Errors.Add(ex.Message);
                return result;
            }
        }

        /// <summary>
        /// Failures are only logged, so the caller cannot tell whether the cancel succeeded.
        /// </summary>
        public async Task Cancel(string jobIdentifier)
        {
            try
            {
                await apiClient.CancelExportByIdentifier(jobIdentifier);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ExportLiveJobStopAsync");
            }
        }
    }
}
