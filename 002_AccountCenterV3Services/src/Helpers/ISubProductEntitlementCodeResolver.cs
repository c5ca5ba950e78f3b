/*
 * Internal contract for listing sub product keys and reading each key's entitlement product code.
 */
using System.Collections.Generic;

namespace AccountCenterV3.Services.Helpers
{
    internal interface ISubProductEntitlementCodeResolver
    {
        IReadOnlyList<string> GetSubProductKeys();

        string GetSubProductEntitlementProductCode(string subProductKey);
    }
}
