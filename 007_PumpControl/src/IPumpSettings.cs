/*
 * Settings for manual and continuous fill and drain flow rates, the continuous amount and a
 * gradient profile. DefaultValue attributes give each default, e.g. flow rates of 4000 and a
 * disabled gradient running from 2000 to 4000 over 120.
 */
using System.ComponentModel;

namespace PumpControl;

public interface IPumpSettings
{
    [DefaultValue(4000)]
    int ManualFillFlowRate { get; set; }
    
    [DefaultValue(4000)]
    int ManualDrainFlowRate { get; set; }
    
    [DefaultValue(4000)]
    int ContinuousFillFlowRate { get; set; }
    
    [DefaultValue(4000)]
    int ContinuousDrainFlowRate { get; set; }
    
    [DefaultValue(1)]
    int ContinuousAmount { get; set; }
    
    [DefaultValue(false)]
    bool GradientEnabled { get; set; }
    
    [DefaultValue(2000)]
    int GradientStart { get; set; }
    
    [DefaultValue(4000)]
    int GradientEnd { get; set; }
    
    [DefaultValue(120)]
    int GradientDuration { get; set; }
}
