/*
 * A remove-component orchestrator that is set up for one kind of target before it runs: a Pou, a
 * task, a communication component, a configurator device named by extension URN, or a program link
 * named by task, link order and program name.
 */
using System;
using AgentModel.Implementations.Saga;
using UniformResourceName;

namespace Application;

public interface IRemoveComponentService : IOrchestrator
{
    IOrchestrator ConfigureForPou(Guid deviceComponentUId, Guid removingComponentUId, Urn pluginUrn);
    IOrchestrator ConfigureForTask(Guid deviceComponentUId, Guid removingComponentUId, Urn pluginUrn);
    IOrchestrator ConfigureForConfiguratorDevice(Guid removingComponentUId, Urn extensionUrn);
    IOrchestrator ConfigureForCommunicationComponent(Guid deviceComponentUId, Guid removingComponentUId, Urn pluginUrn);
    IOrchestrator ConfigureForProgramLink(Guid taskComponentUId, int linkOrder, string programName);
}
