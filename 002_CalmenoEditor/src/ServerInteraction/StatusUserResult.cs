/*
 * Lists user status check results: activated, trial, blocked, unknown, or error cases.
 */
namespace Calmeno.Editor.ServerInteraction
{
    public enum StatusUserResult
    {
        Activated,
        WrongInfo,
        TrialPeriod,
        TrialPeriodPlus,
        Blocked,
        UnknownUser,
        Error,
        SignatureError,
        TimeoutExpired
    }
}
