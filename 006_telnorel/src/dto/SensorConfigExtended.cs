/*
 * A spare sensor channel that adds a name, source, unit and linear signal-to-value scaling to the
 * base sensor config.
 */
namespace telnorel.dto;

public class SensorConfigExtended : SensorConfig
{
    /// <summary>
    /// Hides the base member with new, so it reads true only through a SensorConfigExtended
    /// reference.
    /// </summary>
    public new bool IsSpareChannel => true;
    private string _unit = string.Empty;
    public string SourceChannel { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public SensorConfigExtended() 
    { 
        Name = "-";
        SourceChannel = "-";
        // The defaults map a 4000 to 20000 signal onto 0 to 15000, with no offsets.
        SigMin = 4000;
        SigMax = 20000;
        SensMin = 0;
        SensMax = 15000;
        ScalingFactor = 1;
        Unit = "N.A.";
        SigMinOffset = 0;
        SigMaxOffset = 0;
    }

    public double CalculateValue(double inValue)
    {
        // Any null bound or offset returns the input unchanged, as does a zero-width signal range.
        if (this.SensMin == null || this.SensMax== null || this.SigMin == null || this.SigMax == null 
        || this.SigMinOffset == null || this.SigMaxOffset == null)
        {
            return inValue;
        }
        else
        {
            // Apply offsets
            var sigMinWithOffset = (double)(this.SigMin.Value + this.SigMinOffset.Value);
            var sigMaxWithOffset = (double)(this.SigMax.Value + this.SigMaxOffset.Value);

            // Avoid division by zero
            if (sigMaxWithOffset - sigMinWithOffset == 0)
            {
                return inValue;
            }

            // Normalize the input value to [0.0, 1.0] range based on range [SigMin+Offset, SigMax+Offset]
            var normalized = (inValue - sigMinWithOffset) / (sigMaxWithOffset - sigMinWithOffset);

            // Scale to [SensMin, SensMax]
            var calculatedValue = normalized * (this.SensMax.Value - this.SensMin.Value) + this.SensMin.Value;

            // With the defaults, 12000 gives (12000 - 4000) / 16000 = 0.5, and 0.5 * 15000 = 7500.
            // The result is not clamped, so 2000 gives -1875.
            double returnValue = calculatedValue;
            return returnValue;
        }
        
    }
}
