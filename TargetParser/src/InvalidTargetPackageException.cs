/*
 * Thrown when a target package cannot be read: missing file, no zip, no hljtarget.json, invalid
 * JSON or no Metadata.Id.
 */
namespace TargetParser;

public sealed class InvalidTargetPackageException(string message, Exception? innerException = null)
    : Exception(message, innerException);
