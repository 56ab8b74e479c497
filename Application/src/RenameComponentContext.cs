/*
 * Input for a rename saga: the component's id and plugin URN, the new name, the header completed
 * at the end, and the agent that started the edit. That agent receives CancelNameEditing when the
 * rename fails or is compensated.
 */
using System;
using AgentModel.Contract;
using AgentModel.Messages;
using UniformResourceName;

namespace Application;

public readonly struct RenameComponentContext
{
    public Guid ComponentUId { get; }
    
    public Urn PluginUrn { get; }
    
    public string NewName { get; }
    
    public CompletionHeader Header { get; }
    
    public IAgent Sender { get; }

    public RenameComponentContext(
        Guid componentUId, 
        Urn pluginUrn,
        string newName, 
        CompletionHeader header,
        IAgent sender)
    {
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        NewName = newName;
        Header = header;
        Sender = sender;
    }
}
