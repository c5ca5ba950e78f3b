/*
 * Applies an override product section onto the current one, leaving the whole merge to
 * ConfigManager.MergeProductConfig.
 */
using AccountCenterV3.Utils.Config;

namespace AccountCenterV3.Services.Helpers
{
    internal static class ProductConfigOverrideApplier
    {
        public static ProductConfigSection Apply(ProductConfigSection current, ProductConfigSection overrideProduct)
        {
            return ConfigManager.MergeProductConfig(current, overrideProduct);
        }
    }
}
