/*
 * Hands out clients that all share one SocketsHttpHandler, which recycles pooled connections every
 * five minutes.
 */
using System.Net.Http;

namespace Updates;

public class HttpClientProvider : IHttpClientProvider
{
    private readonly HttpMessageHandler _handler;

    internal HttpClientProvider() =>
        _handler = new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes(5) };

    /// <summary>
    /// With false, disposing a client leaves the shared handler alive, and the one-hour timeout
    /// applies to each request.
    /// </summary>
    public IHttpClient CreateClient() => new HttpClientProxy(new HttpClient(_handler, false) { Timeout = TimeSpan.FromHours(1) });
}
