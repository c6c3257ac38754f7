/*
 * Owns one HttpClient for the service's lifetime and disposes it along with the service.
 */
using System.Net.Http;

namespace BelsaBex.Ots.Services
{
    public class HttpClientService : IHttpClientService
    {
        public HttpClient Client { get; } = new HttpClient();

        public void Dispose()
        {
            Client.Dispose();
        }
    }
}
