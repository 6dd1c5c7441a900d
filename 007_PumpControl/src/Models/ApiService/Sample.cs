/*
 * SampleShort extended with a name and a unit, both empty strings until set.
 */
namespace PumpControl.Models.ApiService
{
    public class Sample : SampleShort
    {
        public string Name { get; set; } = string.Empty;

        public string Unit { get; set; } = string.Empty;
    }
}
