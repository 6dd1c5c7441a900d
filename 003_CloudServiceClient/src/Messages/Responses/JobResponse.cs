/*
 * One job's export status; IsCompleted is nullable, so the service may leave it unset.
 */
namespace CloudServiceClient.Messages.Responses
{
    public class JobResponse
    {
        public string Identifier { get; set; }
        public bool IsExporting { get; set; }
        public bool? IsCompleted { get; set; }
        public bool HasErrors { get; set; }
    }
}
