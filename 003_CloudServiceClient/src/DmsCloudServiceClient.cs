/*
 * Wraps the export service's HTTP endpoints: reads go through the base class's Get, and writes
 * post a JSON body built by Json. StartExport reports a failed status inside its
 * StartExportResponse, while CancelExportByIdentifier raises one through EnsureSuccessStatusCode.
 */
using CloudServiceClient.Messages.Responses;
using CloudServiceClient.Serializable;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace CloudServiceClient
{
    /// <summary>
    /// HTTP client of the DMS cloud export service at the configured base address.
    /// </summary>
    public class DmsCloudServiceClient : ApiClient
    {
        public DmsCloudServiceClient(string baseAddress) : base(baseAddress)
        {
        }

        public Task<ExportInfoResponse> GetExportInfo() => Get<ExportInfoResponse>("api/export");

        public async Task<StartExportResponse> StartExport(string[] jobIdentifiers)
        {
            // The identifiers go out as one JSON array body.
            var response = await Post("api/export", Json(jobIdentifiers)).ConfigureAwait(false);
            // The body is read before the status check because both branches deserialize it.
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                return new StartExportResponse { IsSuccessful = true, ExportResponse = JsonConvert.DeserializeObject<ExportInfoResponse>(content) };
            // When the body yields no ErrorResponse, the HTTP reason phrase becomes its single
            // message.
            return new StartExportResponse { ErrorResponse = JsonConvert.DeserializeObject<ErrorResponse>(content) ?? new ErrorResponse { Messages = new[] { response.ReasonPhrase } } };
        }

        public Task<Dictionary<string, IList<ExportError>>> GetExportErrors() => Get<Dictionary<string, IList<ExportError>>>("api/export/errors");

        /// <summary>
        /// Escaping keeps the identifier one path segment, so "a/b" is sent as "a%2Fb".
        /// </summary>
        public Task<JobResponse> GetJobByIdentifierWithStatuses(string jobIdentifier) => Get<JobResponse>("api/jobs/" + System.Uri.EscapeDataString(jobIdentifier));

        public Task<IEnumerable<JobResponse>> GetJobsWithStatuses() => Get<IEnumerable<JobResponse>>("api/jobs");

        public Task<DatabaseInfoResponse> GetDatabaseInfo() => Get<DatabaseInfoResponse>("api/database");

        public async Task CancelExportByIdentifier(string jobIdentifier)
        {
            // The single identifier is sent as a quoted JSON string, not as an array.
            var response = await Post("api/export/cancel", Json(jobIdentifier)).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Serializes with Newtonsoft defaults and marks the body as UTF-8 JSON.
        /// </summary>
        private static StringContent Json(object value) => new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
    }
}
