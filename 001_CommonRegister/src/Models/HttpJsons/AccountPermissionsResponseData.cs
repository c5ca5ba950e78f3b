/*
 * Shapes the product-permissions reply. Each ProductPermission inherits every LogonAuthData quota
 * field and adds a product id, name, system and unit.
 */
using System;

namespace CommonRegister.Models.HttpJsons
{
    public class AccountPermissionsResponseData
    {
        public ProductPermission[] products { get; set; }
    }


    public class ProductPermission : LogonAuthData
    {
        public int pid { get; set; }
        public string product_name { get; set; }
        public string system { get; set; }
        public int unit_id { get; set; }
        public string ExpireDate
        {
            get
            {
                var timeStamp = expire_time;
                // An expire_time of 0 shows "--" instead of a date.
                if (timeStamp == 0)
                {
                    return "--";
                }
                // Moves the 1970-01-01 epoch into local time and then adds the seconds. In UTC+8,
                // 86400 gives 1970-01-02 08:00, shown as 1970-01-02.
                DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                DateTime toNow = dtStart.AddSeconds(timeStamp);
                return toNow.ToString("yyyy-MM-dd");
            }
        }
    }
}
