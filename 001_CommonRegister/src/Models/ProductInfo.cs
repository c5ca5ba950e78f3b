using System.Windows;
using CommonRegister.Models.HttpJsons;

namespace CommonRegister.Models
{
    /// <summary>
    /// Plain descriptor of a product with brand, product, numeric ProductID and ProductName.
    /// </summary>
    public class ProductInfo
    {
        public string Brand           { get; set; }
        public string Product         { get; set; }
        public int    ProductID       { get; set; }
        public string ProductName     { get; set; }
    }
}
