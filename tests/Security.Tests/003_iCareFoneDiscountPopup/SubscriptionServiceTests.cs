/*
 * Checks the plans and sales channel that the subscription service reads from its embedded data
 * for a product id. Describe flattens a result into one string: channel, then each plan's id,
 * original and discounted price and checkout query. One assertion thus covers order and every
 * field. Product 999999 is absent from the data and gets the default plans.
 */
using System.Linq;
using iCareFone.DiscountPopup.Services;
using Xunit;

namespace Security.Tests.DiscountPopup
{
    /// <summary>
    /// Plans and channel from the embedded datas.json; each plan's DccParam is the query of the
    /// checkout URL that its buy button opens.
    /// </summary>
    public class SubscriptionServiceTests
    {
        private static string Describe(iCareFone.DiscountPopup.Models.PlansWithChannelResult result) =>
            result.Channel + ": " + string.Join(", ", result.Plans.Select(p => $"{p.Id} {p.OriginalPrice}/{p.DiscountedPrice} {p.DccParam}"));

        [Fact]
        public void KnownProductGetsItsPlansAndChannel()
        {
            var result = new SubscriptionService().GetPlansWithChannelAsync(1).Result;

            Assert.Equal("seo: month 29.95/20.96 a=c21, year 49.95/34.96 a=c22, lifetime 59.95/41.96 a=c23", Describe(result));
            Assert.True(result.Plans.Single(p => p.Id == "lifetime").IsHighlighted);
        }

        [Fact]
        public void PpcProductGetsThePpcChannel()
        {
            Assert.Equal("ppc", new SubscriptionService().GetPlansWithChannelAsync(2).Result.Channel);
        }

        [Fact]
        public void UnknownProductGetsTheDefaultPlans()
        {
            var result = new SubscriptionService().GetPlansWithChannelAsync(999999).Result;

            // In the defaults only lifetime is discounted, at the same 41.96 that product 1 gets.
            Assert.Equal("seo: month 29.95/29.95 a=c21, year 49.95/49.95 a=c22, lifetime 59.95/41.96 a=c23", Describe(result));
        }
    }
}
