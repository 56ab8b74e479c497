/*
 * Puts SHA-256 hashing of a file, returned as a hex string, behind an interface so tests can
 * substitute a mock.
 */
namespace Updates;

public interface IComputeSha256Service
{
	/// <summary>
	/// Computes the Sha256 of the given file.
	/// </summary>
	/// <param name="path">The file path.</param>
	/// <returns>The SHA-256 hash as a hex string.</returns>
	/// <exception cref="IOException">If the file cannot be read or the path does not point to an existing file.</exception>
	public string Compute(string path);
}
