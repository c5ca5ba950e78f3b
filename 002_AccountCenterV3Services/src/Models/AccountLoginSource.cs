/*
 * Ways an account login was established, with Unknown as the zero default.
 */
namespace AccountCenterV3.Services.Models
{
    internal enum AccountLoginSource
    {
        Unknown = 0,
        Interactive = 1,
        SilentLogin = 2,
        SharedLogin = 3
    }
}
