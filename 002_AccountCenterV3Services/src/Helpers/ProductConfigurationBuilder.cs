/*
 * Builds a mapping configuration whose parts are never null: an omitted or null main product
 * becomes an empty MainProductInfoMapping and omitted sub products an empty dictionary, which
 * ExternalProductInfoResolver then reads as an empty main mapping and no sub products.
 */
using System.Collections.Generic;
using AccountCenterV3.Services.Interfaces;

namespace AccountCenterV3.Services.Helpers
{
    public static class ProductConfigurationBuilder
    {
        public static ProductInfoMappingConfiguration CreateProductInfoMapping(
            MainProductInfoMapping mainProduct = null,
            Dictionary<string, SubProductInfoMapping> subProducts = null)
        {
            return new ProductInfoMappingConfiguration
            {
                MainProduct = mainProduct ?? new MainProductInfoMapping(),
                SubProducts = subProducts ?? new Dictionary<string, SubProductInfoMapping>()
            };
        }
    }
}
