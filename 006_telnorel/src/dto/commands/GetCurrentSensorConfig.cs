/*
 * Builds a GET_CURRENT_SENSOR_CONFIG command with no fields beyond those its base class supplies.
 */
namespace telnorel.dto.commands;

public class GetCurrentSensorConfig : ControlCommandBase
{    
    public GetCurrentSensorConfig() : base("GET_CURRENT_SENSOR_CONFIG")
    {
    }
}
