/*
 * A compact export summary of one job: its state, password and link, a progress value, and error
 * and warning lists that start empty rather than null.
 */
using CloudServiceClient.Enums;
using System.Collections.Generic;

namespace CloudServiceClient.Messages.Responses
{
    public class ShortResponse
    {
        public ExportStates ExportState { get; set; }
        public string OneJobPassword { get; set; }
        public string OneJobPasswordLink { get; set; }
        public double Progress { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();
    }
}
