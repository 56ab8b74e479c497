/*
 * Converts a public standard component into an internal node, converting each child by its runtime
 * type and linking it back to this node as its parent. Children may be programs, other POUs, GVLs,
 * tasks, nested standards or passive components, and any other type stops the conversion with an
 * error. Passive components become ProjectNodeInternalStandartInstanceless nodes, which keep
 * properties but have no instance name and no children.
 */
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Properties;

namespace SourceGenerator.Infrastructure.Project;

internal class ProjectNodeInternalStandard : ProjectNodeInternalInstanced
{
    public IReadOnlyCollection<PropertyDataForOneChannel> Properties
    {
        get;
        init;
    }

    public ProjectNodeInternalStandard()  : base( "Std", "Std0", int.MaxValue )
    {
    }

    public ProjectNodeInternalStandard( ProjectNodeStandart standard
                                      , int _number = int.MaxValue
                                      , ProjectNodeInternal? the_parent = null ) : base( standard.Id, standard.InstanceName, _number )
    {
        Id           = standard.Id;
        InstanceName = standard.InstanceName;
        Parent       = the_parent;

        // May be null when the standard has no properties; see ToInternal.
        Properties = PropertyToPropertyInternal.ToInternal( standard.Properties );

        // Если Нодов нет поставим null чтобы доктавтор не входил в подинстансы
        List< ProjectNodeInternal > listNodesInternal = new List< ProjectNodeInternal >();

        // A null public list gives null Nodes, while a non-null but empty one gives an empty list,
        // so the two cases stay distinguishable.
        if ( standard.Nodes != null )
        {
            foreach ( var oneNode in standard.Nodes )
            {
                switch ( oneNode )
                {
                    case ProjectNodePOU pou when pou is ProjectNodeProgram:
                        listNodesInternal.Add( new ProjectNodeInternalProgramm( ( ProjectNodeProgram )pou, int.MaxValue, the_parent : this ) );
                        break;
                    case ProjectNodePOU pou1:
                        listNodesInternal.Add( new ProjectNodeInternalFileSource( pou1, int.MaxValue, the_parent : this ) );
                        break;
                    case ProjectNodeGVL gvl:
                        // The id and file name come from the GVL, and the instance name is "gvl"
                        // followed by the public GVL node's hash code.
                        listNodesInternal.Add( new ProjectNodeInternalFileSource( gvl.Id, gvl.FileName, "gvl" + gvl.GetHashCode(), int.MaxValue, the_parent : this ) );
                        break;
                    case ProjectNodeTask task:
                        // Nested tasks and standards run the same conversion on their own
                        // children, so the whole subtree is built here with parent links pointing
                        // upward.
                        listNodesInternal.Add( new ProjectNodeInternalTask( task, int.MaxValue, TheParent : this ) );
                        break;
                    case ProjectNodeStandart standard1:
                        listNodesInternal.Add( new ProjectNodeInternalStandard( standard1, int.MaxValue, the_parent : this ) );
                        break;
                   case ProjectNodePassiveComponent passive:
                        listNodesInternal.Add( new ProjectNodeInternalStandartInstanceless( passive, int.MaxValue, the_parent : this ) );
                        break;
                   
                    default:
                        // An unknown node type aborts the whole conversion, and because Nodes is
                        // assigned only after the loop, no partial list is stored.
                        throw new SourceGeneratorException( Strings.UnknowTypeOfProjectNode );
                }
            }

            Nodes = listNodesInternal;
        }
        else
        {
            Nodes = null;
        }
    }
}

/// <summary>
/// Component without an instance, derived straight from the base node. It keeps only an id, a
/// parent and converted properties, and it has no Nodes, so it never has children.
/// </summary>
internal class ProjectNodeInternalStandartInstanceless: ProjectNodeInternal
{
    public IReadOnlyCollection<PropertyDataForOneChannel> Properties
    {
        get;
        init;
    }

    public ProjectNodeInternalStandartInstanceless()  : base( "Std", int.MaxValue )
    {
    }

    public ProjectNodeInternalStandartInstanceless( ProjectNodePassiveComponent standard
                                      , int _number = int.MaxValue
                                      , ProjectNodeInternal? the_parent = null ) : base( standard.Id, _number )
    {
        Id           = standard.Id;
        Parent       = the_parent;

        Properties = PropertyToPropertyInternal.ToInternal( standard.Properties );

    }
}
