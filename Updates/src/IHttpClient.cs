namespace Updates;

/// <summary>
/// This interface allows for mocking a http client.
/// </summary>
public interface IHttpClient : IDisposable
{
	/// <summary>
	/// Perform a GET request.
	/// </summary>
	/// <param name="requestUri">The request address.</param>
	/// <returns>The content of a response.</returns>
	Task<string> GetStringAsync(
		string requestUri);

	/// <summary>
	/// Perform a GET request with a byte array return type.
	/// </summary>
	/// <param name="requestUri">The request address.</param>
	/// <returns>The content of a response.</returns>
	Task<byte[]> GetByteArrayAsync(
		string requestUri);
}
