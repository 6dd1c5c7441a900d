/*
 * Builds a SET_ALARM_CONSTRAINT_LIST command holding one AlarmConstraint. The list is initialized
 * before the constructor body runs, so the Add succeeds.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetAlarmConstraint : ControlCommandBase
{
    [JsonPropertyName("constraints")]
    public List<AlarmConstraint> Constraints { get; set; }= new List<AlarmConstraint>();
    
    public SetAlarmConstraint(AlarmConstraint alarmConstraint) : base("SET_ALARM_CONSTRAINT_LIST")
    {
        Constraints.Add(alarmConstraint);
    }
}
