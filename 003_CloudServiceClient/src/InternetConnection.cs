using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CloudServiceClient
{
    public static class InternetConnection
    {
        /// <summary>
        /// Address (URL) whose host and port are tried to tell that the internet is reachable.
        /// Empty: any network interface that is up counts.
        /// </summary>
        public static string Address { get; set; } = "";

        public static bool IsAvaillable()
        {
            if (string.IsNullOrWhiteSpace(Address))
                return NetworkInterface.GetIsNetworkAvailable();
            try
            {
                var uri = new Uri(Address);
                using var client = new TcpClient();
                return client.ConnectAsync(uri.Host, uri.Port).Wait(TimeSpan.FromSeconds(3)) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
