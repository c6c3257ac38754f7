using System;
using System.Net.Http;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// The program's one HTTP client, shared by every service that talks to a server.
    /// </summary>
    public interface IHttpClientService : IDisposable
    {
        HttpClient Client { get; }
    }
}
