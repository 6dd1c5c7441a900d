/*
 * A value-type snapshot of one pump pressure, temperature and fan-speed reading.
 */
namespace PumpControl
{
	public struct PumpInfo
	{
		public int Pressure { get; set; }
		public double Temperature { get; set; }
		public int FanSpeed { get; set; }
	}
}
