/*
 * Combined live values of the active pumps: maximum and average discharge pressure, combined rate
 * and total, for all pumps and for each of the groups A to D. MultiPumpControl computes them.
 */
namespace PumpControl.Models
{
    public class MultiPumpData
    {
        public ChannelModel PressureMax { get; set; } = new ChannelModel("PressureMax");
        public ChannelModel PressureAverage { get; set; } = new ChannelModel("PressureAverage");
        public ChannelModel CombinedPumpRate { get; set; } = new ChannelModel("CombinedPumpRate");
        public ChannelModel CombinedPumpTotal { get; set; } = new ChannelModel("CombinedPumpTotal");
        public ChannelModel PressureMaxA { get; set; } = new ChannelModel("PressureMaxA");
        public ChannelModel PressureAverageA { get; set; } = new ChannelModel("PressureAverageA");
        public ChannelModel CombinedPumpRateA { get; set; } = new ChannelModel("CombinedPumpRateA");
        public ChannelModel CombinedPumpTotalA { get; set; } = new ChannelModel("CombinedPumpTotalA");
        public ChannelModel PressureMaxB { get; set; } = new ChannelModel("PressureMaxB");
        public ChannelModel PressureAverageB { get; set; } = new ChannelModel("PressureAverageB");
        public ChannelModel CombinedPumpRateB { get; set; } = new ChannelModel("CombinedPumpRateB");
        public ChannelModel CombinedPumpTotalB { get; set; } = new ChannelModel("CombinedPumpTotalB");
        public ChannelModel PressureMaxC { get; set; } = new ChannelModel("PressureMaxC");
        public ChannelModel PressureAverageC { get; set; } = new ChannelModel("PressureAverageC");
        public ChannelModel CombinedPumpRateC { get; set; } = new ChannelModel("CombinedPumpRateC");
        public ChannelModel CombinedPumpTotalC { get; set; } = new ChannelModel("CombinedPumpTotalC");
        public ChannelModel PressureMaxD { get; set; } = new ChannelModel("PressureMaxD");
        public ChannelModel PressureAverageD { get; set; } = new ChannelModel("PressureAverageD");
        public ChannelModel CombinedPumpRateD { get; set; } = new ChannelModel("CombinedPumpRateD");
        public ChannelModel CombinedPumpTotalD { get; set; } = new ChannelModel("CombinedPumpTotalD");

        /// <summary>
        /// The data of the first unit whose settings have loaded; the settings screen reads it.
        /// </summary>
        public DeviceData FirstLoadedSettingsDeviceData { get; set; }
    }
}
