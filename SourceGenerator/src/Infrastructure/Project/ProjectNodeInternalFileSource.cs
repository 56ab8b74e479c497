/*
 * Leaf node built either from an explicit id, file name and instance name, or from a public POU
 * node. Both constructors end with Nodes set to null, so the node never has children.
 */
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Properties;

namespace SourceGenerator.Infrastructure.Project;

// Класс, который будет использоваться для копирования файлов из исходников в выхлоп
internal class ProjectNodeInternalFileSource : ProjectNodeInternalPOU
{
    public ProjectNodeInternalFileSource( ) : base( "source", "source.st", "source0" )
    {
    }

    public ProjectNodeInternalFileSource( string id
                                        , string _fileName
                                        , string _Instance
                                        , int number = int.MaxValue
                                        , ProjectNodeInternal? the_parent = null ) : base( id, _fileName, _Instance, number, the_parent )
    {
        // Null marks that this node has no children list at all.
        Nodes = null;
    }

    public ProjectNodeInternalFileSource( ProjectNodePOU source
                                        , int number = int.MaxValue
                                        , ProjectNodeInternal? the_parent = null  ) : base( source, number, the_parent )
    {
        // A public POU with any child nodes is rejected with an error, not converted with its
        // children dropped.
        if ( source.Nodes?.Count > 0 )
        {
            throw new SourceGeneratorException( string.Format( Strings.UnexpectedSubNodes, "ProjectNodeInternalFileSource" ) );
        }

        Nodes = null;
    }
}
