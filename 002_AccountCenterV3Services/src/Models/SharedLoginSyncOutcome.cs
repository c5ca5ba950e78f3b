/*
 * Results of syncing a shared login, with Ignored as the zero default.
 */
namespace AccountCenterV3.Services.Models
{
    internal enum SharedLoginSyncOutcome
    {
        Ignored = 0,
        Deferred = 1,
        Synchronized = 2,
        Stale = 3,
        LoggedOut = 4
    }
}
