/*
 * Service database size: used space in megabytes, limit in gigabytes.
 */
namespace CloudServiceClient.Messages.Responses
{
    public class DatabaseInfoResponse
    {
        public double SizeMb { get; set; }
        public double LimitGb { get; set; }
    }
}
