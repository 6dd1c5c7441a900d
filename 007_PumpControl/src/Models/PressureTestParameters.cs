/*
 * Holds settings for a pressure test run.
 */
namespace PumpControl.Models;

public class PressureTestParameters
{
    public int Rpm { get; set; }
    public double DurationSec { get; set; }
    /// <summary>
    /// Truncates: 1.2345 s gives 1234 ms.
    /// </summary>
    public int DurationMSec { get => (int)(DurationSec * 1000); }
    public int Gear { get; set; }
}
