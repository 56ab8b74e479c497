/*
 * Holds the target template data that source generation reads. The data is a tree of target
 * leaves, each paired with the contents of its component source files, plus dictionaries of
 * source-code templates, sources, binary content and visual components, and the modifications,
 * files-to-PLC set and metadata. Everything is supplied once, through the constructor or init
 * accessors, and is only read afterwards.
 */
using System.Collections.ObjectModel;
using SourceGenerator.Domain.SourcesGen;

namespace SourceGenerator.Infrastructure.Target;

public sealed class ComponentSourceContent
{
    public required string SourceFilename { get; init; }

    public required string FilenameForInstance { get; init; }

    public SourceGenFileEnum TypeOfSource { get; init; }

    public string Content { get; init; }

    /// <summary>
    /// This constructor is not marked as setting required members, so an object initializer must
    /// still set SourceFilename and FilenameForInstance. The empty strings and the TEMPLATE default
    /// matter only for the optional members.
    /// </summary>
    public ComponentSourceContent()
    {
        FilenameForInstance = string.Empty;
        SourceFilename = string.Empty;
        TypeOfSource = SourceGenFileEnum.TEMPLATE;
        Content = string.Empty;
    }
};

public sealed class TargetTemplate
{
    public IReadOnlyCollection<TargetLeafAndTemlates> TargetTree
    {
        get;
        init;
    }

    public IReadOnlyDictionary<string, string> SourceCodeTemplates
    {
        get;
        init;
    }

    public IReadOnlyDictionary<string, SourcesAndDefines> SourceCodes
    {
        get;
        init;
    }

    public IReadOnlyDictionary<string, byte[]> BinContent
    {
        get;
        init;
    }

    public IEnumerable<IReadOnlyDictionary<string, string>> VisualComponents
    {
        get;
        init;
    }

    public IEnumerable<Modification> Modifications
    {
        get;
        init;
    }

    public MetadataInfo Metadata
    {
        get;
        init;
    }

    public Files2PLCSet Files2PLCSets
    {
        get;
        init;
    }

    /// <summary>
    /// Stores the given collection references without copying them, so changes made later to a
    /// mutable collection behind these interfaces show through the properties.
    /// </summary>
    public TargetTemplate(
        IReadOnlyCollection<TargetLeafAndTemlates> _TargetTree,
        IReadOnlyDictionary<string, string> _SourceCodeTemplates,
        IReadOnlyDictionary<string, SourcesAndDefines> _SourceCodes,
        IReadOnlyDictionary<string, byte[]> _BinContent,
        IEnumerable<IReadOnlyDictionary<string, string>> _VisuComponentsList,
        IEnumerable<Modification> _Modifications,
        Files2PLCSet _files2PLC,
        MetadataInfo _Metadata
    )
    {
        this.TargetTree = _TargetTree;
        this.SourceCodes = _SourceCodes;
        this.SourceCodeTemplates = _SourceCodeTemplates;
        this.BinContent = _BinContent;
        this.VisualComponents = _VisuComponentsList;
        this.Modifications = _Modifications;
        this.Files2PLCSets = _files2PLC;
        this.Metadata = _Metadata;
    }
}

public class TargetLeafAndTemlates
{
    public required TargetLeaf Leaf
    {
        get;
        init;
    }

    /// <summary>
    /// Not required, so it stays null when an initializer leaves it out.
    /// </summary>
    public ReadOnlyCollection<ComponentSourceContent> FilesContent
    {
        get;
        init;
    }
}
