using System;

/// <summary>
/// Defines the scope of stdout capture functionality.
/// </summary>
public enum CaptureScope
{
    /// <summary>
    /// Capture stdout only for the current session.
    /// </summary>
    SessionLocal = 0,
    
    /// <summary>
    /// Capture stdout globally for the entire application.
    /// </summary>
    Global = 1
}

/// <summary>
/// Flags enum for configuring prefix formatting options in capture output.
/// Can be combined to include multiple information types in captured output.
/// </summary>
[Flags]
public enum PrefixOptions
{
    /// <summary>
    /// No prefix is added to the captured output.
    /// </summary>
    None = 0,
    
    /// <summary>
    /// Add timestamp to the captured output.
    /// </summary>
    Timestamp = 1,
    
    /// <summary>
    /// Add process ID to the captured output.
    /// </summary>
    ProcessId = 2,
    
    /// <summary>
    /// Add process name to the captured output.
    /// </summary>
    ProcessName = 4
}
