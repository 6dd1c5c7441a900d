/*
 * One export error's text; GetExportErrors maps keys to lists of these.
 */
namespace CloudServiceClient.Serializable
{
    public class ExportError
    {
        public string ErrorMessage { get; set; }
    }
}
