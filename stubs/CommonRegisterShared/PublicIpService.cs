// Stand-in for the maker's CommonRegisterShared public-IP look-up service: it answers from this
// machine's own network interfaces and sends nothing off the machine.
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CommonRegisterShared.HelpersInternal
{
    public static class PublicIpService
    {
        /// <summary>The first IPv4 address of an interface that is up and not loopback, or null.</summary>
        public static Task<string> GetPublicIpFastestAsync()
        {
            string ip = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .FirstOrDefault();
            return Task.FromResult(ip);
        }
    }
}
