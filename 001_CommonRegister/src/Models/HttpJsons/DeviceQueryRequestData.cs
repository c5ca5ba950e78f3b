/*
 * Request body carrying a string array of devices for the device query.
 */
namespace CommonRegister.Models.HttpJsons
{
    public class DeviceQueryRequestData
    {
        public string[] devices { get; set; }
    }
}
