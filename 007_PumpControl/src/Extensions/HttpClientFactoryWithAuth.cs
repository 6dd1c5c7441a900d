using System.Net.Http.Headers;
using System.Text;

namespace PumpControl.Extensions
{
    public static class HttpClientFactoryWithAuth
    {
        private static string ApiUsername = "admin";
        private static string ApiPassword = "admin";

        public static HttpClient Create()
        {
            var httpClient = new HttpClient();

            var byteArray = Encoding.ASCII.GetBytes($"{ApiUsername}:{ApiPassword}");
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));

            return httpClient;
        }
    }
}
