/*
 * Three polling states for entitlements, with Idle as the zero default.
 */
namespace AccountCenterV3.Services.Interfaces
{
    public enum EntitlementsPollingState
    {
        Idle = 0,
        Running = 1,
        Paused = 2,
    }
}
