/*
 * Handles the start of project creation by asking the project repository to create a new project,
 * then completes the header once the repository runs the creation callback.
 */
using AgentModel;
using AgentModel.Messages;
using OnlineMode.Application.Messages.ProjectRepository;

namespace OnlineMode.Application;

using AgentModel.Contract;
using FunctionalProgramming;
using Domain.Project;

internal class ProjectCreationStartedEventHandler(IRepositoryAgent<Project> projectRepository) : IProjectCreationStartedEventHandler
{
    public Task Handle(CompletionHeader header) => 
        projectRepository.Send(new CreateNewProject(_ => Task.CompletedTask.Then(header.Complete)));
}
