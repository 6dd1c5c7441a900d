namespace PumpControl.Autorate;

/// <summary>
/// Specifies the comparison mode for evaluating conditions in autorate processing.
/// </summary>
public enum ComparisonMode
{
    /// <summary>
    /// Indicates that the condition should be greater than or equal to a specified value.
    /// </summary>
    GreaterOrEqual,

    /// <summary>
    /// Indicates that the condition should be lower than or equal to a specified value..
    /// </summary>
    LowerOrEqual,
}
