/*
 * Pushes a session's saved breakpoints to the device and records what the device confirmed. A
 * three-step saga runs in order. First it checks for breakpoints and loads the debuggable
 * component file paths. Next it sends only the breakpoints in those files and maps each confirmed
 * file to its component UId. Last it adds the confirmed breakpoints to the session. The two
 * mutable fields carry results between steps, and the parent orchestrator is told the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Session.Commands;
using OnlineMode.Application.Messages;
using OnlineMode.Application.Messages.ProjectRepository;
using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Application.Properties;
using Breakpoint = LanguageServerProxy.Messages.OnlineMode.Breakpoint;

namespace OnlineMode.Application
{
    /// <summary>
    /// Carries the inputs for one run: the session to update, the breakpoints saved for it, and the
    /// agent that receives BreakpointsInitialized or BreakpointsNotInitialized.
    /// </summary>
    public readonly struct InitializeBreakpointsContext
    {
        internal int SessionId { get; }
        internal FList<PluginsBridge.Messages.Breakpoint> Breakpoints { get; }
        internal IAgent ParentOrchestrator { get; }

        public InitializeBreakpointsContext(int sessionId, FList<PluginsBridge.Messages.Breakpoint> breakpoints,
            IAgent parentOrchestrator)
        {
            SessionId = sessionId;
            Breakpoints = breakpoints;
            ParentOrchestrator = parentOrchestrator;
        }
    }
    
    internal class InitializeComponentBreakpointsOrchestrator : Orchestrator
    {
        private readonly InitializeBreakpointsContext _context;
        private readonly IAgent<ILanguageServerMessage> _lspAdapter;
        private readonly IRepositoryAgent<Session> _sessionRepository;
        private readonly IRepositoryAgent<Project> _projectRepository;
        /// <summary>
        /// Keyed by component UId and filled only from the device's confirmed breakpoints; a later
        /// group for the same component overwrites the earlier one.
        /// </summary>
        private readonly Dictionary<Guid, FList<Breakpoint>> _breakpointsToInitialize;
        /// <summary>
        /// Set by the first step and unwrapped in the second, which relies on the first step having
        /// run.
        /// </summary>
        private Option<FList<string>> _debuggableComponentFilePaths;
        
        internal InitializeComponentBreakpointsOrchestrator(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            InitializeBreakpointsContext context,
            IAgent<ILanguageServerMessage> lspAdapter,
            IRepositoryAgent<Session> sessionRepository,
            IRepositoryAgent<Project> projectRepository)
            : base(errorHandler, logAgent)
        {
            _context = context;
            _lspAdapter = lspAdapter;
            _sessionRepository = sessionRepository;
            _projectRepository = projectRepository;
            _breakpointsToInitialize = new Dictionary<Guid, FList<Breakpoint>>();

            // SetBreakpointsOnDevice reads the paths stored by this step, and AddNewBreakpoints
            // reads the map filled by the pivot step, so this registration order has to stay as it
            // is.
            AddReadOnlyStep
            (
                stepName: nameof(CheckInitializationBreakpoints),
                execute: CheckInitializationBreakpoints
            );

            AddPivotingStep
            (
                stepName: nameof(SetBreakpointsOnDevice), 
                execute: SetBreakpointsOnDevice
            );

            AddRepeatableStep
            (
                stepName: nameof(AddNewBreakpoints),
                execute: AddNewBreakpoints
            );
        }

        private Task CheckInitializationBreakpoints()
        {
            // An empty breakpoint list turns Some(false) into None, which rejects the saga with a
            // resource message and skips the project lookup. Otherwise an empty list of debuggable
            // paths fails the saga, since no breakpoint could match.
            return Prelude.Some(!_context.Breakpoints.IsEmpty)
                .Where(hasBreakpoints => hasBreakpoints)
                .Match(
                    whenSome: _ =>
                    {
                        return _projectRepository.Ask<Option<FList<string>>>(new LoadAllDebuggableComponentFilePaths())
                            .Then(filePaths => filePaths.Unwrap())
                            .Peek(filePaths => _debuggableComponentFilePaths = filePaths)
                            .Then(filePaths => filePaths.IsEmpty
                                ? SagaFailure()
                                : ContinueSaga()
                            );
                    },
                    whenNone: () => RejectSaga(Resources.NoInitializationBreakpoints)
                );
        }
        
        private Task SetBreakpointsOnDevice()
        {
            return Prelude.Some(_debuggableComponentFilePaths.Unwrap()
                .SelectMany(filePath => _context.Breakpoints.Choose(breakpoint => 
                    Prelude.Some()
                        .Where(_ => string.Equals(breakpoint.FileName, filePath, StringComparison.OrdinalIgnoreCase))
                        .Map(_ => new BreakpointParameters
                        {
                            FileName = breakpoint.FileName,
                            LineNumber = breakpoint.LineNumber,
                            Offset = breakpoint.Offset
                        }))))
                .Map(parameters => new SetBreakpointsCommand
                {
                    SessionId = _context.SessionId,
                    Parameters = parameters.ToImmutableArray(),
                    OnSuccess = async result =>
                    {
                        // Groups the device's reply by file name ignoring case and resolves each
                        // group's file to a component UId through the project repository before
                        // the saga continues.
                        await result.Breakpoints
                            .GroupBy(b => b.FileName, StringComparer.OrdinalIgnoreCase)
                            .ForEach(async breakpoints =>
                            {
                                var componentUId = (await _projectRepository
                                    .Ask<Option<Guid>>(new LoadComponentUIdByFilePath(breakpoints.Key))).Unwrap();
                                
                                _breakpointsToInitialize[componentUId] = breakpoints.ToFList();
                            });
                        await ContinueSaga();
                    }, 
                    OnFailure = SagaFailure
                })
                .Tap(command => _lspAdapter.Send(command)); 
            
        }

        private Task AddNewBreakpoints()
        {
            // Flattens the map into one list by translating each confirmed breakpoint with its
            // component UId, then executes AddBreakpoints on the session; success continues the
            // saga and failure fails it.
            return _sessionRepository.Send(new UpdateSession(
                session =>
                {
                    return Task.CompletedTask.Then(() => session.Execute(new AddBreakpoints(
                        _breakpointsToInitialize
                            .SelectMany(breakpoints => breakpoints.Value.Select(breakpoint =>
                                Translator.From(breakpoints.Key, breakpoint)))
                            .ToFList())
                    ));
                },
                null,
                _ => ContinueSaga(),
                SagaFailure));
        }

        protected override Task OnSagaCompleted()
        {
            return _context.ParentOrchestrator.Send(new BreakpointsInitialized());
        }

        protected override Task OnSagaFailed()
        {
            return _context.ParentOrchestrator.Send(new BreakpointsNotInitialized());
        }

        /// <summary>
        /// This class raises rejection when there were no breakpoints to send, and the parent
        /// receives BreakpointsInitialized for it, the same message as for completion.
        /// </summary>
        protected override Task OnSagaRejected()
        {
            return _context.ParentOrchestrator.Send(new BreakpointsInitialized());
        }
    }
}
