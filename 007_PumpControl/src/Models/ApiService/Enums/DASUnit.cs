namespace PumpControl.Models.ApiService.Enums;

/// <summary>
/// Represents the units controlled by the Automatic Drilling Rig control system.
/// </summary>
public enum DASUnit
{
    /// <summary>
    /// For measurements or control settings that involves or are shared between multiple units, such as total rates or total pressure differences.
    /// </summary>
    Combined = 0,

    /// <summary>
    /// The injection pump of the acid unit that transports the acid from the storage tanks into the wellbore.
    /// </summary>
    Pump = 1,

    /// <summary>
    /// The transition pump of the acid unit that transports the acid from the pump inlet tank into the suction side of the 'Pump' unit.
    /// </summary>
    BoostPump = 2,

    /// <summary>
    /// The device that pumps a non-compressible fluid called cement into the pipes.
    /// </summary>
    Opta = 3,

    /// <summary>
    /// The device that manages missile valve operations used in drilling unit + the safety control circuit.
    /// </summary>
    MissileValveControl = 4,

    /// <summary>
    /// Platform in drilling rigs used to load acid containers.
    /// </summary>
    AcidPump = 5,
}
