/*
 * Converts a public task into an internal node: its properties are converted, and each child is
 * converted by its runtime type with this task set as the child's parent.
 */
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Properties;

namespace SourceGenerator.Infrastructure.Project;

internal class ProjectNodeInternalTask : ProjectNodeInternalInstanced
{
    public IReadOnlyCollection<PropertyDataForOneChannel> Properties
    {
        get;
        init;
    }

    public ProjectNodeInternalTask() : base( "Tsk", "Tsk0", int.MaxValue )
    {
    }

    public ProjectNodeInternalTask( ProjectNodeTask task
                                  , int             number    = int.MaxValue
                                  , ProjectNodeInternal? TheParent = null ) : base( task.Id, task.InstanceName, number )
    {
        Parent = TheParent;

        // May be null when the task has no properties.
        Properties = PropertyToPropertyInternal.ToInternal( task.Properties );

        // Если Нодов нет поставим null чтобы доктавтор не входил в подинстансы
        List< ProjectNodeInternal >listNodesInternal = new List< ProjectNodeInternal >();

        // As in the standard node, null public Nodes gives null, and an empty public list gives an
        // empty list.
        if ( task.Nodes != null )
        {
            foreach ( var oneNode in task.Nodes )
            {
                // A task accepts only GVLs, programs, nested tasks and standard components;
                // passive components and any other type throw, and since Nodes is set after the
                // loop, nothing partial is stored.
                switch ( oneNode )
                {
                    case ProjectNodeGVL gvl:
                        listNodesInternal.Add( new ProjectNodeInternalFileSource( gvl.Id, gvl.FileName, "gvl" + gvl.GetHashCode(), int.MaxValue, the_parent : this ) );
                        break;
                    case ProjectNodeProgram programm:
                        listNodesInternal.Add( new ProjectNodeInternalProgramm( programm, int.MaxValue, the_parent : this ) );
                        break;
                    case ProjectNodeTask subTask:
                        listNodesInternal.Add( new ProjectNodeInternalTask( subTask, int.MaxValue, TheParent : this ) );
                        break;
                    // Only containers that are standards match here; every other kind of container
                    // reaches the default branch.
                    case ProjectNodeContainer container when container is ProjectNodeStandart standard:
                        listNodesInternal.Add( new ProjectNodeInternalStandard( standard, int.MaxValue, the_parent : this ) );
                        break;
                    default:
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
