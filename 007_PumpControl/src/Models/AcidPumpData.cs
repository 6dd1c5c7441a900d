// Live state of the acid skid: its acid valve and whether its pump runs.
namespace PumpControl.Models
{
    public class AcidPumpData
    {
        public ValveData AcidValve { get; set; } = new ValveData();
        public bool PumpIsRunning { get; set; }
    }
}
