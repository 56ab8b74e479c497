/*
 * Gathers the disk operations the update process needs behind one mockable contract: reading and
 * writing whole files, listing files by directory and pattern, and checking, deleting and moving
 * single files. Only reading and writing file contents return tasks. Listing, existence checks,
 * deletion, moves and directory creation are synchronous, so a mock must shape its return values
 * the same way. ScanDirectory passes the SearchOption through, so the caller decides whether
 * subdirectories are searched.
 */
namespace Updates;

/// <summary>
/// Because this interface is internal, only its own assembly and any friend assemblies can see it,
/// unlike the public hashing, HTTP and signature interfaces. A mock in a separate test project
/// therefore needs InternalsVisibleTo access.
/// </summary>
internal interface IFileManager
{
	// https://learn.microsoft.com/en-gb/dotnet/standard/io/how-to-read-text-from-a-file

	/// <summary>
	/// Read all text from a file.
	/// </summary>
	/// <param name="fileName">The name of the file to read.</param>
	/// <returns>The contents of the file as a string.</returns>
	public Task<string> ReadAllText(
		string fileName);

	/// <summary>
	/// Get all files in a directory matching the search pattern.
	/// </summary>
	/// <param name="path">The directory path to search.</param>
	/// <param name="searchPattern">The search pattern to match files.</param>
	/// <param name="searchOption">Option to include subdirectories in the search.</param>
	/// <returns>An enumerable of file paths matching the criteria.</returns>
	public IEnumerable<string> ScanDirectory(
		string path,
		string searchPattern,
		System.IO.SearchOption searchOption);

	/// <summary>
	/// Create a directory if it does not exist.
	/// </summary>
	/// <param name="directory">The directory path to create.</param>
	public void CreateDirectory(
		string directory);

	/// <summary>
	/// Write all bytes to a file.
	/// </summary>
	/// <param name="fileName">The name of the file to write.</param>
	/// <param name="bytes">The bytes to write to the file.</param>
	/// <returns>A task representing the asynchronous operation.</returns>
	public Task WriteAllBytes(
		string fileName,
		byte[] bytes);

	/// <summary>
	/// Write all text to a file.
	/// </summary>
	/// <param name="path">The path of the file to write.</param>
	/// <param name="contents">The text contents to write to the file.</param>
	/// <returns>A task representing the asynchronous operation.</returns>
	public Task WriteAllText(
		string path,
		string contents);

	/// <summary>
	/// Check if a file exists at the specified path.
	/// </summary>
	/// <param name="fileName">The file path to check.</param>
	/// <returns>True if the file exists, false otherwise.</returns>
	public bool ExistsFile(
		string fileName);

	/// <summary>
	/// Delete a file from the file system.
	/// </summary>
	/// <param name="fileName">The file path to delete.</param>
	public void DeleteFile(
		string fileName);

	/// <summary>
	/// Move a file from one location to another.
	/// </summary>
	/// <param name="sourceFileName">The source file path.</param>
	/// <param name="destFileName">The destination file path.</param>
	public void MoveFile(
		string sourceFileName,
		string destFileName);
}
