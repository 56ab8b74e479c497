/*
 * ConfigureForAddVariables and ConfigureForRemoveVariables carry no data, so only their type tells
 * them apart. UpdatePollingVariablesContext is a read-only struct that fixes a component id, a
 * trigger and a plugin URN at construction.
 */
using System;
using AgentModel;
using FunctionalProgramming;
using UniformResourceName;


namespace OnlineMode.Application.UpdatePollingVariablesSaga;

public sealed class ConfigureForAddVariables
{
}

public sealed class ConfigureForRemoveVariables
{
}

public readonly struct UpdatePollingVariablesContext
{
    public UpdatePollingVariablesContext(Guid componentUId, Trigger trigger, Urn pluginUrn)
    {
        ComponentUId = componentUId;
        Trigger = trigger;
        PluginUrn = pluginUrn;
    }

    public Guid ComponentUId { get; }
    public Urn PluginUrn { get; }
    public Trigger Trigger { get; }
}
