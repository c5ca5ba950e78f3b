/*
 * Overall permission query outcome, from success through setup problems to partial or full
 * failure.
 */
namespace AccountCenterV3.Services.Models
{
    public enum SubProductPermissionsQueryStatus
    {
        Succeeded = 0,
        NotInitialized = 1,
        NotLoggedIn = 2,
        NoSubProductsConfigured = 3,
        PartialFailure = 4,
        RequestFailed = 5
    }
}
