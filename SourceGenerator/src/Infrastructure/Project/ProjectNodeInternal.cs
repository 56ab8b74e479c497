/*
 * Base node of the internal project tree: each node holds an Id, an instance number and a parent
 * link, and passes itself to a visitor through Accept. Unless the caller supplies a number,
 * instance numbers come from one static counter shared by every node.
 */
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Properties;

namespace SourceGenerator.Infrastructure.Project;

internal class ProjectNodeInternal
{
    private static int NewNumber = 0;

    public string Id
    {
        get;
        init;
    }

    public int InstanceNumber { get; set; }

    public void SetInstanceNumber( int theInstanceNumber )
    {
        InstanceNumber = theInstanceNumber;
    }

    public ProjectNodeInternal? Parent
    {
        get;
        set;
    }

    public void SetParent( ProjectNodeInternal? theParent )
    {
        Parent = theParent;
    }

    /// <summary>
    /// Double dispatch to the visitor. Because ChannelsInSlave and Index are passed by ref, the
    /// visitor's changes to them reach the caller and carry on to the next node visited.
    /// </summary>
    internal virtual Dictionary<string, string> Accept( IVisitor vis
                                                      , bool isPassive
                                                      , bool HasSubsPassive
                                                      , List<Dictionary<string, string>> previousSectionsList
                                                      , ref int ChannelsInSlave
                                                      , ref int Index
                                                      , IReadOnlyDictionary<string, string> globalEnvironment  )
    {
        return vis.Visit( this, isPassive, HasSubsPassive, previousSectionsList, ref ChannelsInSlave, ref Index, globalEnvironment );
    }

    private ProjectNodeInternal( )
    {
        Id = "nonono";
        InstanceNumber = NewNumber++;
    }

    /// <summary>
    /// int.MaxValue means no number was given, so the node takes the next counter value. Example:
    /// two nodes built without a number get 0 and 1, while a node given 7 keeps 7 and leaves the
    /// counter at 2.
    /// </summary>
    public ProjectNodeInternal( string _id, int _number = int.MaxValue )
    {
        Id = _id;

        InstanceNumber = _number == int.MaxValue ? NewNumber++ : _number;
    }
}
