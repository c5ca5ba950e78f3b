/*
 * Holds an Email and Code pair for order information.
 */
namespace CommonRegister.Models.HttpJsons
{
    public class OrderInfoJson
    {
        public string Email { get; set; }
        public string Code { get; set; }
    }
}
