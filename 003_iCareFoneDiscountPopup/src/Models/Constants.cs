/*
 * Channel tags; SubscriptionService uses the "seo" value whenever a product names no channel.
 */
namespace iCareFone.DiscountPopup.Models
{
    public static class Constants
    {
        public const string DefaultChannel = "seo";
        public const string PpcChannel = "ppc";
    }
}
