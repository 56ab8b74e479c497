/*
 * Adds a file name to an instanced node. The node is built either from explicit values or from a
 * public POU node, taking its id, file name and instance name. Both constructors attach the given
 * parent, and neither leaves the node with children.
 */
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Properties;

namespace SourceGenerator.Infrastructure.Project;

// Класс, который будет являться базовой для всех POU имеющих свой экземпляр
// (все POU кроме исходников и GVL)
// к ним относится программы, standard-ы и  TASK-и
internal class ProjectNodeInternalPOU : ProjectNodeInternalInstanced
{
    public string FileName
    {
        get;
        init;
    } = string.Empty;

    public ProjectNodeInternalPOU( string id
                                 , string _fileName
                                 , string _Instance
                                 , int number = int.MaxValue
                                 , ProjectNodeInternal? the_parent = null
                                 ) : base( id, _Instance, number )
    {
        FileName = _fileName;
        Parent = the_parent;
    }

    /// <summary>
    /// The instance number comes from the number argument, not from the public node, so passing
    /// int.MaxValue takes the next value of the shared counter.
    /// </summary>
    public ProjectNodeInternalPOU( ProjectNodePOU anyPou
                                 , int number = int.MaxValue
                                 , ProjectNodeInternal? the_parent = null
                                 ) : base( anyPou.Id, anyPou.InstanceName, number )
    {
        Parent = the_parent;
        FileName = anyPou.FileName;
        InstanceName = anyPou.InstanceName;

        // Any child nodes on the public POU raise an error that names this class, and this check
        // runs inside the base constructor before a derived constructor's body.
        if ( anyPou.Nodes?.Count > 0 )
        {
            throw new SourceGeneratorException( string.Format( Strings.UnexpectedSubNodes, "ProjectNodeInternalPOU" ) );
        }

        Nodes = null;
    }
}
