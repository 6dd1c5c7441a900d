/*
 * Request for readings naming a unit type and a unit number, which defaults to zero.
 */
using PumpControl.Models.ApiService.Enums;

namespace PumpControl.Models.ApiService
{
    public class ReadingsRequest
    {
        public DASUnit Unit { get; set; }
        public int UnitNr { get; set; } = 0;
    }
}
