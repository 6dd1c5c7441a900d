/*
 * Readings result whose samples are full Sample objects, each with a name and unit.
 */
namespace PumpControl.Models.ApiService
{
    public class Readings : ReadingsBase
    {
        public List<Sample> Samples { get; set; } = new List<Sample>();
    }
}
