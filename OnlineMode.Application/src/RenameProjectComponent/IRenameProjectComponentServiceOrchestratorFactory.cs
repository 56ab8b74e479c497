/*
 * Replaces the file paths of one project component as a single-step saga. The step sends
 * UpdateProject to the project repository. Its callback runs ChangeComponentFilePaths on the
 * project with the component id and path list from the context. Success continues the saga,
 * failure goes to SagaFailure, and both outcomes complete the caller's header.
 */
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Project.Commands;
using OnlineMode.Application.Messages.ProjectRepository;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;

namespace OnlineMode.Application.RenameProjectComponent
{
    /// <summary>
    /// UpdateProject is sent without an id, so ComponentUId is used only inside
    /// ChangeComponentFilePaths to select the component. FilePaths is passed to that command as the
    /// whole list.
    /// </summary>
    internal readonly struct RenameProjectComponentContext
    {
        internal Guid ComponentUId { get; }
        internal FList<string> FilePaths { get; }
        internal CompletionHeader Header { get; }

        internal RenameProjectComponentContext(Guid componentUId, FList<string> filePaths, CompletionHeader header)
        {
            ComponentUId = componentUId;
            Header = header;
            FilePaths = filePaths;
        }
    }
    
    internal sealed class RenameProjectComponentService : Orchestrator
    {
        private readonly IRepositoryAgent<Project> _projectRepository;
        private readonly RenameProjectComponentContext _context;
    
        public RenameProjectComponentService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
            IRepositoryAgent<Project> projectRepository, RenameProjectComponentContext context) 
            : base(errorHandler, logAgent)
        {
            _projectRepository = projectRepository;
            _context = context;
            AddPivotingStep("RenameComponent", RenameComponent);
        }

        /// <summary>
        /// The command runs inside the repository's update callback, so the change is applied to
        /// the project the repository holds.
        /// </summary>
        private Task RenameComponent()
        {
            return _projectRepository.Send(new UpdateProject(project =>
                {
                    return Task.CompletedTask.Then(() =>
                        {
                           project.Execute(new ChangeComponentFilePaths(_context.ComponentUId, _context.FilePaths)); 
                        });
                }, _=> ContinueSaga(), SagaFailure));
        }

        protected override Task OnSagaCompleted()
        {
            return Task.CompletedTask.Then(() => _context.Header.Complete());
        }

        protected override Task OnSagaFailed()
        {
            return Task.CompletedTask.Then(() => _context.Header.Complete());
        }
    }
}
