using System.Net.NetworkInformation;

namespace CloudServiceClient
{
    public static class InternetConnection
    {
        /// <summary>
        /// Any network interface that is up counts.
        /// </summary>
        public static bool IsAvaillable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
