/*
 * Internal contract for handling a project-creation-started event identified by its completion
 * header.
 */
using System.Threading.Tasks;
using AgentModel.Messages;

namespace OnlineMode.Application;

internal interface IProjectCreationStartedEventHandler
{
   Task Handle(CompletionHeader header);
}
