/*
 * A job within the running export: its one-job password and link, status flags, and units keyed by
 * string, each holding a nullable time it was last processed.
 */
using System;
using System.Collections.Generic;

namespace CloudServiceClient.Serializable
{
    /// <summary>
    /// One job of the service's running export.
    /// </summary>
    public class ExportJob
    {
        public string OneJobPassword { get; set; }
        public string OneJobPasswordLink { get; set; }
        public bool HasErrors { get; set; }
        public bool IsCompleted { get; set; }
        public Dictionary<string, ExportUnit> Units { get; set; } = new Dictionary<string, ExportUnit>();
    }

    public class ExportUnit
    {
        public DateTime? LastProcessed { get; set; }
    }
}
