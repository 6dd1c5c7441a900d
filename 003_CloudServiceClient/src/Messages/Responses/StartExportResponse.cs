using System.Collections.Generic;

namespace CloudServiceClient.Messages.Responses
{
    /// <summary>
    /// Answer to a start request: the export on success, else the service's messages.
    /// </summary>
    public class StartExportResponse
    {
        public bool IsSuccessful { get; set; }
        public ExportInfoResponse ExportResponse { get; set; }
        public ErrorResponse ErrorResponse { get; set; }
    }

    public class ErrorResponse
    {
        public IEnumerable<string> Messages { get; set; } = new List<string>();
    }
}
