/*
 * Per-sub-product permission results, covering missing or duplicate PIDs and request failure.
 */
namespace AccountCenterV3.Services.Models
{
    public enum SubProductPermissionsItemStatus
    {
        Succeeded = 0,
        PidNotConfigured = 1,
        DuplicatePid = 2,
        RequestFailed = 3
    }
}
