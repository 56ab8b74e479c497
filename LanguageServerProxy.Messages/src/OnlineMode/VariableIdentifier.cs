/*
 * Where the language server finds a variable: the document, an optional range, an optional
 * group and an optional project.
 */
namespace LanguageServerProxy.Messages.OnlineMode;

public sealed class VariableIdentifier(string uri, Range? range, string? group, ProjectParameter? project)
{
    public string Uri { get; } = uri;

    public Range? Range { get; } = range;

    public string? Group { get; } = group;

    public ProjectParameter? Project { get; } = project;
}
