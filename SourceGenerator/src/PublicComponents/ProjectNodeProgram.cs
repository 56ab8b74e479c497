/*
 * POU node with an optional IsLink flag, which is null when unset.
 */
using SourceGenerator.Properties;

namespace SourceGenerator.PublicComponents;

public sealed class ProjectNodeProgram : ProjectNodePOU
{
    public bool? IsLink;

};
