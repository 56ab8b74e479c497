/*
 * Creates disposable HTTP clients on demand, so tests can substitute fake network access.
 */
namespace Updates;

public interface IHttpClientProvider
{
	/// <summary>
	/// Create a http client.
	/// </summary>
	/// <returns>Http client for network communications.</returns>
	IHttpClient CreateClient();
}
