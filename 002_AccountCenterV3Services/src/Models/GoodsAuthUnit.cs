/*
 * Authorization time units from Lifetime down to Second, with None as zero.
 */
namespace AccountCenterV3.Services.Models
{
    public enum GoodsAuthUnit
    {
        None = 0,
        Lifetime = 1,
        Year = 2,
        Quarter = 3,
        Month = 4,
        Week = 5,
        Day = 6,
        Second = 7
    }
}
