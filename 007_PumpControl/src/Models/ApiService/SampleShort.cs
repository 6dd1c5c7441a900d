/*
 * Pairs a measurement identifier, which starts empty rather than null, with its numeric value.
 */
using PumpControl.Models.ApiService.DTO;

namespace PumpControl.Models.ApiService
{
    public class SampleShort
    {
        public string Id { get; set; } = string.Empty;
        public double Value { get; set; }
    }
}
