using CloudServiceClient.Serializable;
using System.Collections.Generic;

namespace CloudServiceClient.Messages.Responses
{
    /// <summary>
    /// The service's running export; ExportId is null while none runs.
    /// </summary>
    public class ExportInfoResponse
    {
        public string ExportId { get; set; }
        public Dictionary<string, ExportJob> Jobs { get; set; }
    }
}
