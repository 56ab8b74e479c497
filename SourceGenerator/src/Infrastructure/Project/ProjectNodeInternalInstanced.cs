/*
 * Node with an instance name and an optional list of child nodes; the container types fill the
 * list in their constructors, and SetNodes can replace it later.
 */
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Properties;

namespace SourceGenerator.Infrastructure.Project;

internal class ProjectNodeInternalInstanced : ProjectNodeInternal
{
    /// <summary>
    /// Null when the node has no children list; a container built from a public node whose list is
    /// non-null gets a list here, possibly empty.
    /// </summary>
    public IEnumerable<ProjectNodeInternal>? Nodes
    {
        get;
        set;
    }

    public ProjectNodeInternalInstanced( )  : base( "nonono", int.MaxValue )
    {
        InstanceName = "nono";
    }

    public ProjectNodeInternalInstanced( string _id, string _instance, int _number ) : base( _id, _number )
    {
        InstanceName = _instance;
    }

    public string InstanceName
    {
        get;
        init;
    }

    public void SetNodes(  IEnumerable<ProjectNodeInternal>? theNodes )
    {
        Nodes = theNodes;
    }
}
