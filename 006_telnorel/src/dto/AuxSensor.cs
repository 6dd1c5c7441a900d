/*
 * One auxiliary sensor of a powertrain in the HMI settings; no field of it is read here.
 */
namespace telnorel.dto;

public class AuxSensor
{
}
