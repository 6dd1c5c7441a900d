/// <summary>
/// Names four HTTP endpoint kinds; their numeric values run 0 to 3 in declaration order.
/// </summary>
public enum HttpEndpointType
{
    Registration,
    Readings,
    Errors,
    DM1
}
