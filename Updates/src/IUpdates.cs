/*
 * Defines a two-step update workflow. Check scans a directory and streams each outdated product as
 * it is found, using a public key file. Update takes such products, possibly a filtered subset,
 * and applies them. It reports the outcome as a Result of Unit, which carries no value on success.
 * Both methods accept an optional async log callback.
 */
using FunctionalProgramming;

namespace Updates;

public interface IUpdates
{
	/// <summary>
	/// Scan a directory for json files and check for updates.
	/// </summary>
	/// <param name="scanningDirectory">The directory that is checked for outdated files.</param>
	/// <param name="publicKeyFileName">File path to your public key file.</param>
	/// <param name="log">An optional log for events.</param>
	/// <returns>An async enumerator with a list of outdated files.</returns>
	IAsyncEnumerable<OutdatedProduct> Check(
		string scanningDirectory,
		string publicKeyFileName,
		Func<string, Task>? log = null);

	/// <summary>
	/// Update the scanning directory for the given set of outdated products.
	/// </summary>
	/// <param name="outdatedProducts">Set of outdated products to update.</param>
	/// <param name="log">An optional log for events.</param>
	/// <returns>A result containing the update status.</returns>
	Task<Result<Unit>> Update(
		IEnumerable<OutdatedProduct>
		outdatedProducts,
		Func<string, Task>? log = null);
}
