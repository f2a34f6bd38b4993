/*
 * Creates a new HttpClient on each call, which the caller disposes. Its base address is the
 * config's ServiceUrl, and it carries an HTTP Basic Authorization header of username:password,
 * encoded as UTF-8 and then Base64.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Dorlavex.Sync.Client.SyncApi
{
    /// <summary>Makes HTTP clients with a config's URL and Basic credentials.</summary>
    public class SyncApiClientFactory
    {
        public HttpClient CreateClient(ServiceSourceConfig config)
        {
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{config.ServiceUsername}:{config.ServicePassword}"));
            return new HttpClient
            {
                BaseAddress = new Uri(config.ServiceUrl),
                DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Basic", credentials) }
            };
        }
    }
}
