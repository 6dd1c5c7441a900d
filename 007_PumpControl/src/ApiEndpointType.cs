namespace PumpControl;

/// <summary>
/// Defines the types of API endpoints available in the system.
/// Each endpoint type represents a specific area of equipment or data that can be accessed.
/// </summary>
public enum ApiEndpointType
{
    /// <summary>Endpoint for reading measurement data.</summary>
    Readings,
}
