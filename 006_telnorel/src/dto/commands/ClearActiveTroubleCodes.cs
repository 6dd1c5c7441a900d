/*
 * Asks the pump to clear its active trouble codes (DM1), sent by MelvariaApi.ConfirmDM.
 */
namespace telnorel.dto.commands;

public class ClearActiveTroubleCodes : ControlCommandBase
{
    public ClearActiveTroubleCodes() : base("CLEAR_ACTIVE_TROUBLE_CODES")
    {
    }
}
