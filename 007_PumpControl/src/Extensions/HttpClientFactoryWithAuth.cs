/*
 * Builds a new HttpClient whose requests all carry HTTP Basic authentication. The username and
 * password come from the application settings, which are read again on each call.
 */
using System.Net.Http.Headers;
using System.Text;

namespace PumpControl.Extensions
{
    public static class HttpClientFactoryWithAuth
    {
        /// <summary>
        /// The credentials are the ApiUsername and ApiPassword of the application settings.
        /// </summary>
        public static HttpClient Create()
        {
            var httpClient = new HttpClient();
            var settings = ApplicationSettings.Read();

            // Encoding.ASCII turns any non-ASCII character in the credentials into a question
            // mark.
            var byteArray = Encoding.ASCII.GetBytes($"{settings.ApiUsername}:{settings.ApiPassword}");
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));

            return httpClient;
        }
    }
}
