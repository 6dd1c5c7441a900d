/*
 * One action of an alarm in the alarm config; no field of it is read here.
 */
namespace telnorel.dto;

public class AlarmAction
{
}
