namespace CloudServiceClient.Enums
{
    /// <summary>
    /// State of a job's export as CloudExport reports it: Exporting while the service works on
    /// it, Completed once all its data is in the cloud, Error when it failed or is unknown.
    /// </summary>
    public enum ExportStates
    {
        Exporting,
        Completed,
        Error
    }
}
