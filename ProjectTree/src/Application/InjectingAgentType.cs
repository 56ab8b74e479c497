/*
 * The roles of the IAgent bindings of InjectModule; the metadata value that InjectAgentAttribute
 * compares.
 */
namespace ProjectTree.Application;

public enum InjectingAgentType
{
    BuildProjectService,
    WriteProjectToDeviceService,
    ProjectSerializer,
    LoadTargetsService,
    TargetSerializer,
    EnableOnlineModeAgent,
    StartDevicePollingAgent,
    AddConfiguratorDeviceComponentService
}
