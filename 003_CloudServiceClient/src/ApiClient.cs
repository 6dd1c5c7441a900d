/*
 * Wraps one HttpClient, created per instance with an optional base address, and gives derived
 * classes helpers for JSON GET, raw-string GET and POST. The GET helpers turn a non-success status
 * into default or an empty string instead of throwing.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CloudServiceClient
{
	public abstract class ApiClient
	{
		private readonly HttpClient client;

		protected ApiClient(string baseAddress)
		{
			// A null or empty base address leaves BaseAddress null, so paths passed to the helpers
			// must then be absolute URIs.
			client = new HttpClient { BaseAddress = string.IsNullOrEmpty(baseAddress) ? null : new Uri(baseAddress) };
		}

		protected async Task<T> Get<T>(string path)
		{
			var response = await client.GetAsync(path).ConfigureAwait(false);
			if (response.IsSuccessStatusCode)
			{
				var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return JsonConvert.DeserializeObject<T>(content);
			}
			return default;
		}

		protected async Task<string> Get(string path)
		{
			var response = await client.GetAsync(path).ConfigureAwait(false);
			if (response.IsSuccessStatusCode)
			{
				var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return content;
			}
			return string.Empty;
		}

		protected async Task<HttpResponseMessage> Post(string path, HttpContent content)
		{
			return await client.PostAsync(path, content).ConfigureAwait(false);
		}
	}
}
