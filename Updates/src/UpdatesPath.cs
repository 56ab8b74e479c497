/*
 * Holds the fixed folder names used for the download cache and the backups.
 */
namespace Updates;

public class UpdatesPath
{
	/// <summary>
	/// The catalog where update files are downloaded.
	/// </summary>
	public const string UpdateCacheCatalog = "update-cache";
	
	/// <summary>
	/// The catalog where backup files are stored.
	/// </summary>
	public const string BackupCatalog = "backup";
}
