/*
 * The agents InjectModule binds to the shared IAgent and IReplyAgent interfaces, told apart by the
 * metadata InjectAgentAttribute matches.
 */
namespace TaskManager.Application;

public enum InjectingAgentType
{
    TaskPresenterManager,
    TaskManagerPresenterManager,
    TaskSerializer
}
