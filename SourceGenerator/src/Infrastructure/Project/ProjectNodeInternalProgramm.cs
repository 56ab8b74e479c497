/*
 * Program node: a POU built from a public program node, taking its id, file name and instance
 * name, and it must not have child nodes.
 */
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Properties;

namespace SourceGenerator.Infrastructure.Project;

internal class ProjectNodeInternalProgramm : ProjectNodeInternalPOU
{
    public ProjectNodeInternalProgramm( ) : base( "prg", "file.st", "prg0" )
    {
    }

    /// <summary>
    /// The parent is attached by the base constructor from the_parent.
    /// </summary>
    public ProjectNodeInternalProgramm( ProjectNodeProgram programm
                                      , int number = int.MaxValue
                                      , ProjectNodeInternal? the_parent = null  ) : base( programm, number, the_parent )
    {
        if ( programm.Nodes?.Count > 0 )
        {
            throw new SourceGeneratorException( string.Format( Strings.UnexpectedSubNodes, "ProjectNodeInternalProgramm" ) );
        }

        Nodes = null;
    }
}
