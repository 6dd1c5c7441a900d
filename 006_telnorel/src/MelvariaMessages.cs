/*
 * Log messages of the MELVARIA calls; each message is its own name.
 */
namespace TelnoRel;

public static class MelvariaMessages
{
    public const string ClearActiveTroubleCodes = nameof(ClearActiveTroubleCodes);
    public const string FailedToClearActiveTroubleCodes = nameof(FailedToClearActiveTroubleCodes);
}
