/*
 * Names a source file of the project by its path.
 */
namespace LanguageServerProxy.Messages;

public sealed class FileIdentifier : DocumentIdentifier
{
    public string FileName { get; init; }
}
