/*
 * Plain settings whose initializers equal their DefaultValue attributes, so code reading either
 * sees the same start value. App passes the manual drain and fill rates, 4000 each, to the pump
 * interface at startup.
 */
using System.ComponentModel;

namespace PumpControl;

/// <summary>
/// The syringe-pump views' settings, starting at the defaults that IPumpSettings gives.
/// </summary>
public class PumpSettings : IPumpSettings
{
    [DefaultValue(4000)]
    public int ManualFillFlowRate { get; set; } = 4000;

    [DefaultValue(4000)]
    public int ManualDrainFlowRate { get; set; } = 4000;

    [DefaultValue(4000)]
    public int ContinuousFillFlowRate { get; set; } = 4000;

    [DefaultValue(4000)]
    public int ContinuousDrainFlowRate { get; set; } = 4000;

    [DefaultValue(1)]
    public int ContinuousAmount { get; set; } = 1;

    [DefaultValue(false)]
    public bool GradientEnabled { get; set; } = false;

    /// <summary>
    /// The gradient defaults to 2000 rising to 4000 over 120, but stays off until GradientEnabled
    /// is set.
    /// </summary>
    [DefaultValue(2000)]
    public int GradientStart { get; set; } = 2000;

    [DefaultValue(4000)]
    public int GradientEnd { get; set; } = 4000;

    [DefaultValue(120)]
    public int GradientDuration { get; set; } = 120;
}
