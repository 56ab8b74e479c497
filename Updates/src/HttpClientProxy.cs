/*
 * Forwards the two download calls to the wrapped HttpClient, and Dispose disposes that client.
 */
namespace Updates;

internal sealed class HttpClientProxy(HttpClient httpClient) : IDisposable, IHttpClient
{
    public Task<string> GetStringAsync(string requestUri) => httpClient.GetStringAsync(requestUri);

    public Task<byte[]> GetByteArrayAsync(string requestUri) => httpClient.GetByteArrayAsync(requestUri);

    public void Dispose() => httpClient.Dispose();
}
