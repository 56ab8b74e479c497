/*
 * Receives online-mode commands and events from the message bus and turns each one into a call on
 * a variable service or on an orchestrator built by a factory. Most handlers do not act at once.
 * They build a function of a CompletionHeader and give it to the confirming dispatcher, which runs
 * it later. Completion is signalled through that header in one of two ways: the handler calls
 * header.Complete after its service task, or it passes the header into the factory that builds the
 * workflow. A few variable-value messages skip the dispatcher and return their service task
 * directly. Component-related events also give the dispatcher a one-element array with the
 * affected component's id.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using AgentModel.Contract;
using AgentModel.Messages;
using AgentModel.Implementations;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using static FunctionalProgramming.DelegateExtensions;
using MessageBus;
using OnlineMode.Application;
using OnlineMode.Application.Messages;
using OnlineMode.Application.UnlinkProgramFromTaskSaga;
using OnlineMode.Messages.Commands;
using OnlineMode.Application.ExecuteDebuggerCommandSaga;
using UpdateProjectSaga = OnlineMode.Application.UpdateProjectSaga;
using ResetSaga = OnlineMode.Application.ResetSaga;
using RenameTaskSaga = OnlineMode.Application.RenameTaskSaga;
using RenameProjectComponent = OnlineMode.Application.RenameProjectComponent;
using PollBreakpointsSaga = OnlineMode.Application.PollBreakpointsSaga;
using LinkProgramToTaskSaga = OnlineMode.Application.LinkProgramToTaskSaga;

namespace OnlineMode.Infrastructure.Adapters;

/// <summary>
/// All handlers are registered in the constructor. The class holds no state besides the injected
/// services, so every handled message leads to its own factory or service call.
/// </summary>
internal sealed class MessageAdapter : MessageEndPoint
{
    /// <summary>
    /// Receives every exception passed to the UnhandledError override.
    /// </summary>
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    
    /// <summary>
    /// Shared by three event handlers, each sending it a different message:
    /// UpdateVariableCollection, AddProgramRootVariables or RemoveProgramVariables. Each of those
    /// handlers completes the header only after this service's Handle task.
    /// </summary>
    private readonly IUpdateVariableCollectionService _updateVariableCollection;
    /// <summary>
    /// Called directly, outside the dispatcher, both for incoming value changes and for dropping a
    /// prepared value.
    /// </summary>
    private readonly IChangeVariableValueService _updateVariableService;
    /// <summary>
    /// Builds the workflow that writes prepared values from one context holding the header and the
    /// command's result channel.
    /// </summary>
    private readonly IWritePreparedValuesServiceFactory _writePreparedValuesServiceFactory;
    /// <summary>
    /// Serves both UnforceAllVariablesCommand and the per-variable VariableForcingResetEvent.
    /// Neither of these goes through the dispatcher.
    /// </summary>
    private readonly IUnforceVariablesService _unforceVariablesService;

    /// <summary>
    /// The enable and disable factories take the header as an argument, so their handlers never
    /// call Complete themselves.
    /// </summary>
    private readonly IDisableOnlineModeServiceFactory _disableOnlineModeServiceFactory;
    private readonly IEnableOnlineModeServiceFactory _enableOnlineModeServiceFactory;
    /// <summary>
    /// Its context is built from the header and the ResetCommand's result channel.
    /// </summary>
    private readonly ResetSaga.IResetServiceFactory _resetServiceFactory;

    /// <summary>
    /// One factory serves four project-tree events. Which change the saga applies depends on the
    /// configure message sent to it before Start: add for opened or added components, remove, or
    /// instance rename.
    /// </summary>
    private readonly UpdateProjectSaga.IUpdateProjectServiceFactory _updateProjectServiceFactory;

    /// <summary>
    /// Receives only the header for ProjectCreationStartedEvent; none of the event's data is passed
    /// on.
    /// </summary>
    private readonly IProjectCreationStartedEventHandler _projectCreationStartedEventHandler;

    /// <summary>
    /// The add and remove breakpoint factories each receive the event's breakpoints together with
    /// the header in a single context.
    /// </summary>
    private readonly IAddNewBreakpointFactory _addNewBreakpointFactory;
    private readonly ISuspendDebuggerServiceFactory _suspendDebuggerServiceFactory;
    /// <summary>
    /// Link and unlink use separate factories. Only the link context includes the task name.
    /// </summary>
    private readonly LinkProgramToTaskSaga.ILinkProgramToTaskServiceFactory _linkProgramToTaskServiceFactory;
    private readonly IUnlinkProgramFromTaskServiceFactory _unlinkProgramFromTaskServiceFactory;
    /// <summary>
    /// Shared by the four stepping commands. The configure message sent before Start chooses step
    /// into, step over, step out or continue, and carries the command's result channel.
    /// </summary>
    private readonly IExecuteDebuggerCommandOrchestratorFactory _executeDebuggerCommandServiceFactory;
    /// <summary>
    /// Used only for TaskComponent renames, with the task's id and new name. Program, function
    /// block and function renames go to the component rename factory with file names instead.
    /// </summary>
    private readonly RenameTaskSaga.IRenameTaskServiceOrchestratorFactory _renameTaskServiceOrchestrator;
    private readonly RenameProjectComponent.IRenameProjectComponentServiceFactory _renameProjectComponentServiceFactory;
    private readonly IRemoveBreakpointsServiceFactory _removeBreakpointsServiceFactory;

    /// <summary>
    /// Builds the ShowDebuggerLocationCommand workflow from the command's result channel and the
    /// header.
    /// </summary>
    private readonly IShowDebuggerLocationServiceFactory _showDebuggingComponentEditorServiceFactory;
    /// <summary>
    /// Started on every BreakpointsStateChangedEvent with only the header, so none of the event's
    /// contents are read.
    /// </summary>
    private readonly PollBreakpointsSaga.IPollBreakpointsServiceFactory _pollBreakpointsServiceFactory;

    /// <summary>
    /// The dispatcher is not kept in a field; only the registered lambdas capture it. Each
    /// forwarding lambda calls Handle, which returns a function of a CompletionHeader without
    /// running any work. The workflow begins only when that function is invoked with a header.
    /// </summary>
    public MessageAdapter(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent, 
        IUpdateVariableCollectionService updateVariableCollection,
        IChangeVariableValueService updateVariableService,
        IWritePreparedValuesServiceFactory writePreparedValuesServiceFactory, 
        IUnforceVariablesService unforceVariablesService,
        IDisableOnlineModeServiceFactory disableOnlineModeServiceFactory,
        IEnableOnlineModeServiceFactory enableOnlineModeServiceFactory,
        IMessageDispatcherWithConfirmation coordinator, 
        UpdateProjectSaga.IUpdateProjectServiceFactory updateProjectServiceFactory, 
        IProjectCreationStartedEventHandler projectCreationStartedEventHandler, 
        ResetSaga.IResetServiceFactory resetServiceFactory,
        IAddNewBreakpointFactory addNewBreakpointFactory,
        ISuspendDebuggerServiceFactory suspendDebuggerServiceFactory,
        LinkProgramToTaskSaga.ILinkProgramToTaskServiceFactory linkProgramToTaskServiceFactory, 
        IUnlinkProgramFromTaskServiceFactory unlinkProgramFromTaskServiceFactory, 
        IExecuteDebuggerCommandOrchestratorFactory executeDebuggerCommandServiceFactory, 
        RenameTaskSaga.IRenameTaskServiceOrchestratorFactory renameTaskServiceOrchestrator, 
        RenameProjectComponent.IRenameProjectComponentServiceFactory renameProjectComponentServiceFactory, 
        IRemoveBreakpointsServiceFactory removeBreakpointsServiceFactory, 
        IShowDebuggerLocationServiceFactory showDebuggingComponentEditorServiceFactory,
        PollBreakpointsSaga.IPollBreakpointsServiceFactory pollBreakpointsServiceFactory)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _updateVariableCollection = updateVariableCollection;
        _updateVariableService = updateVariableService;
        _writePreparedValuesServiceFactory = writePreparedValuesServiceFactory;
        _unforceVariablesService = unforceVariablesService;
        _disableOnlineModeServiceFactory = disableOnlineModeServiceFactory;
        _enableOnlineModeServiceFactory = enableOnlineModeServiceFactory;
        _resetServiceFactory = resetServiceFactory;
        _updateProjectServiceFactory = updateProjectServiceFactory;
        _projectCreationStartedEventHandler = projectCreationStartedEventHandler;
        _addNewBreakpointFactory = addNewBreakpointFactory;
        _suspendDebuggerServiceFactory = suspendDebuggerServiceFactory;
        _linkProgramToTaskServiceFactory = linkProgramToTaskServiceFactory;
        _unlinkProgramFromTaskServiceFactory = unlinkProgramFromTaskServiceFactory;
        _executeDebuggerCommandServiceFactory = executeDebuggerCommandServiceFactory;
        _renameTaskServiceOrchestrator = renameTaskServiceOrchestrator;
        _renameProjectComponentServiceFactory = renameProjectComponentServiceFactory;
        _removeBreakpointsServiceFactory = removeBreakpointsServiceFactory;
        _showDebuggingComponentEditorServiceFactory = showDebuggingComponentEditorServiceFactory;
        _pollBreakpointsServiceFactory = pollBreakpointsServiceFactory;

        RegisterCommandHandler<EnableOnlineModeCommand>(c =>
            coordinator
                .Forward(Handle(c)));
        
        RegisterCommandHandler<DisableOnlineModeCommand>(c =>
            coordinator
                .Forward(Handle(c)));
        
        RegisterCommandHandler<WriteAllPreparedValuesCommand>(c =>
            coordinator
                .Forward(Handle(c)));
        
        // Registered as a plain method group: the returned Task is the handler's result, no
        // CompletionHeader is involved, and the dispatcher never sees this command.
        RegisterCommandHandler<UnforceAllVariablesCommand>(Handle);
        
        RegisterCommandHandler<ResetCommand>(c =>
            coordinator
                .Forward(Handle(c)));
        
        RegisterCommandHandler<StepIntoCommand>(c =>
            coordinator
                .Forward(Handle(c)));
        
        RegisterCommandHandler<StepOverCommand>(c =>
            coordinator
                .Forward(Handle(c)));
        
        RegisterCommandHandler<StepOutCommand>(c =>
            coordinator
                .Forward(Handle(c)));
        
        RegisterCommandHandler<ContinueExecutingCommand>(c =>
            coordinator
                .Forward(Handle(c)));
        
        RegisterCommandHandler<ShowDebuggerLocationCommand>(c =>
            coordinator
                .Forward(Handle(c)));
        
        // The variable collection change and the start of program monitoring are forwarded without
        // an id array.
        RegisterEventHandler<PluginsBridge.Messages.Events.OnlineMode.OnlineVariableCollectionChangedEvent>(e =>
            coordinator
                .Forward(Handle(e)));
        
        RegisterEventHandler<PluginsBridge.Messages.Events.OnlineMode.ProgramMonitoringStartedEvent>(e =>
            coordinator
                .Forward(Handle(e)));
        
        // The stopped program's id is passed to Forward as a one-element array: an id p becomes
        // [p].
        RegisterEventHandler<PluginsBridge.Messages.Events.OnlineMode.ProgramMonitoringStoppedEvent>(e =>
            coordinator
                .Forward(Handle(e),
                    e.ProgramComponentUId.ToEnumerable().ToImmutableArray()));
        
        // Value changes, forcing resets and value resets go straight to their services and return
        // the service task, with no header.
        RegisterEventHandler<PluginsBridge.Messages.Events.OnlineMode.VariableValueChangedEvent>(Handle);
        
        RegisterEventHandler<PluginsBridge.Messages.Events.OnlineMode.VariableForcingResetEvent>(Handle);
        
        RegisterEventHandler<PluginsBridge.Messages.Events.OnlineMode.VariableValueWasResetEvent>(Handle);
        
        // Opened, added and removed components, name changes and instance name changes all give
        // Forward the single affected component id as a one-element array.
        RegisterEventHandler<ProjectTree.Messages.Events.ComponentOpenedEvent>(e =>
            coordinator
                .Forward(Handle(e),
                    e.Component.UniqueId.ToEnumerable().ToImmutableArray()));
        
        RegisterEventHandler<ProjectTree.Messages.Events.PouComponentAddedEvent>(e =>
            coordinator
                .Forward(Handle(e),
                    e.Component.UniqueId.ToEnumerable().ToImmutableArray()));
        
        RegisterEventHandler<ProjectTree.Messages.Events.ComponentRemovedEvent>(e =>
                    coordinator
                        .Forward(Handle(e),
                            e.RemovedComponentUId.ToEnumerable().ToImmutableArray()));
        
        // Link and unlink events give Forward only the handler function, with no id array.
        RegisterEventHandler<ProjectTree.Messages.Events.ProgramLinkedToTaskEvent>(e => 
                    coordinator
                        .Forward(Handle(e)));

        RegisterEventHandler<ProjectTree.Messages.Events.ProgramUnlinkedFromTaskEvent>(e =>
                        coordinator
                            .Forward(Handle(e)));

        RegisterEventHandler<ProjectTree.Messages.Events.ComponentNameChangedEvent>(e =>
            coordinator
                .Forward(Handle(e),
                    e.ChangedComponent.UniqueId.ToEnumerable().ToImmutableArray()));
        
        RegisterEventHandler<ProjectTree.Messages.Events.ComponentInstanceNameChangedEvent>(e =>
            coordinator
                .Forward(Handle(e),
                    e.ComponentUId.ToEnumerable().ToImmutableArray()));
                        
        // Project creation is forwarded without an id array; its handler uses only the header.
        RegisterEventHandler<JalmenexGaltenix.Messages.Events.ProjectCreationStartedEvent>(e =>
                            coordinator
                                .Forward(Handle(e)));

        // Breakpoint additions, removals and state changes, and the language server's suspension
        // event, are all forwarded without an id array.
        RegisterEventHandler<PluginsBridge.Messages.Events.OnlineMode.BreakpointsAddedEvent>(e =>
            coordinator
                .Forward(Handle(e)));

        RegisterEventHandler<PluginsBridge.Messages.Events.OnlineMode.BreakpointsRemovedEvent>(e =>
            coordinator
                .Forward(Handle(e)));

        RegisterEventHandler<PluginsBridge.Messages.Events.OnlineMode.BreakpointsStateChangedEvent>(e =>
            coordinator
                .Forward(Handle(e)));

        RegisterEventHandler<LanguageServerProxy.Bus.Messages.Events.DebuggerSuspendedEvent>(e =>
                coordinator
                    .Forward(Handle(e)));
    }

    /// <summary>
    /// The header is completed through Then after the collection update task, so confirmation
    /// follows the update instead of coming before it.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(PluginsBridge.Messages.Events.OnlineMode.OnlineVariableCollectionChangedEvent ev)
    {
        return header =>
            _updateVariableCollection
                .Handle(new UpdateVariableCollection(ev.OwnerVariableUIds, ev.ComponentUId))
                .Then(header.Complete);
    }
    
    /// <summary>
    /// The factory receives the result channel, project id, project revision and header. Start is
    /// called on the created service and the chain ends with Ignore, so this function never calls
    /// Complete itself.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(EnableOnlineModeCommand c)
    {
        return header =>
            _enableOnlineModeServiceFactory
                .Create(c.Header.ResultChannel, c.ProjectUId, c.ProjectRevision, header)
                .Some()
                .Tap(service =>
                    service
                        .Start())
                .Ignore();
    }
    
    /// <summary>
    /// Same shape as enabling, but the factory gets only the result channel and the header.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(DisableOnlineModeCommand c)
    {
        return header =>
            _disableOnlineModeServiceFactory
                .Create(c.Header.ResultChannel, header)
                .Some()
                .Tap(service =>
                    service
                        .Start())
                .Ignore();
    }
    
    /// <summary>
    /// Returns the created service's Start task directly, without wrapping the service in an
    /// Option.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(WriteAllPreparedValuesCommand c)
    {
        return header =>
            _writePreparedValuesServiceFactory
                .Create(new WritePreparedValuesContext(header, c.Header.ResultChannel))
                .Start();
    }
    
    /// <summary>
    /// Not wrapped in a header function; because it is registered directly, its result is the
    /// service's UnforceAll task.
    /// </summary>
    private Task Handle(UnforceAllVariablesCommand c)
    {
        return _unforceVariablesService
            .UnforceAll();
    }
    
    /// <summary>
    /// Adds the root variables of the program that began monitoring, identified by its component id
    /// and file name, and then completes the header.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(PluginsBridge.Messages.Events.OnlineMode.ProgramMonitoringStartedEvent ev)
    {
        return header =>
            _updateVariableCollection
                .Handle(new AddProgramRootVariables(ev.ProgramComponentUId, ev.FileName))
                .Then(header.Complete);
    }
    
    /// <summary>
    /// Removes the variables of the program whose monitoring stopped, then completes the header.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(PluginsBridge.Messages.Events.OnlineMode.ProgramMonitoringStoppedEvent ev)
    {
        return header =>
            _updateVariableCollection
                .Handle(new RemoveProgramVariables(ev.ProgramComponentUId))
                .Then(header.Complete);
    }
    
    /// <summary>
    /// Unforces the single variable named by the event's id.
    /// </summary>
    private Task Handle(PluginsBridge.Messages.Events.OnlineMode.VariableForcingResetEvent ev)
    {
        return _unforceVariablesService
            .UnforceVariableBy(ev.VariableUId);
    }
    
    /// <summary>
    /// Passes the new value, together with its forced and write-immediately flags, to the service
    /// unchanged.
    /// </summary>
    private Task Handle(PluginsBridge.Messages.Events.OnlineMode.VariableValueChangedEvent ev)
    {
        return _updateVariableService
            .UpdateVariableValueBy(ev.VariableUId, ev.NewValue, ev.IsForced, ev.IsWriteImmediately);
    }
    
    /// <summary>
    /// Removes the prepared value held for this variable id.
    /// </summary>
    private Task Handle(PluginsBridge.Messages.Events.OnlineMode.VariableValueWasResetEvent ev)
    {
        return _updateVariableService
            .RemovePreparedVariableValueBy(ev.VariableUId);
    }

    /// <summary>
    /// A target-typed new builds the reset context from the header and the result channel.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(ResetCommand c)
    {
        return header =>
            _resetServiceFactory
                .Create(new (header, c.Header.ResultChannel))
                .Start();
    }

    /// <summary>
    /// The first Tap sends the configuration and the second starts the saga, so Start always
    /// follows Send. Opening a component and adding one use the same ConfigureForAddComponent
    /// message.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(ProjectTree.Messages.Events.ComponentOpenedEvent ev)
    {
        return header =>
            _updateProjectServiceFactory
                .Create(header)
                .Some()
                .Tap(service => service
                    .Send(new UpdateProjectSaga.ConfigureForAddComponent(ev.Component)))
                .Tap(service => service
                        .Start());
    }
    
    /// <summary>
    /// Configured exactly like the opened-component case, with the added component.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(ProjectTree.Messages.Events.PouComponentAddedEvent ev)
    {
        return header =>
            _updateProjectServiceFactory
                .Create(header)
                .Some()
                .Tap(service => service
                        .Send(new UpdateProjectSaga.ConfigureForAddComponent(ev.Component)))
                .Tap(service => service
                        .Start());
    }
    
    /// <summary>
    /// ConfigureForRemoveComponent is built from the removed component's id alone.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(ProjectTree.Messages.Events.ComponentRemovedEvent ev)
    {
        return header =>
            _updateProjectServiceFactory
                .Create(header)
                .Some()
                .Tap(service => service
                        .Send(new UpdateProjectSaga.ConfigureForRemoveComponent(ev.RemovedComponentUId)
                    ))
                .Tap(service => service
                        .Start());
    }
    
    /// <summary>
    /// Begins from an already-completed task, so the factory call and Start run as successive steps
    /// of the returned Task. The context carries the task component id, link name, task name and
    /// header.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(ProjectTree.Messages.Events.ProgramLinkedToTaskEvent ev)
    {
        return header =>
            Task.CompletedTask
                .Then(() => _linkProgramToTaskServiceFactory.Create(new (ev.TaskComponentUId, ev.LinkName,ev.TaskName, header)))
                .Then(orchestrator => orchestrator.Start());
    }

    /// <summary>
    /// Unlike linking, the context holds no task name: only the task component id, the link name
    /// and the header.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(ProjectTree.Messages.Events.ProgramUnlinkedFromTaskEvent ev)
    {
        return header =>
            Task.CompletedTask
                .Then(() => _unlinkProgramFromTaskServiceFactory
                    .Create(new (ev.TaskComponentUId, ev.LinkName, header)))
                .Then(orchestrator => orchestrator.Start());
    }

    /// <summary>
    /// Chooses a workflow according to the runtime type of the renamed component.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(ProjectTree.Messages.Events.ComponentNameChangedEvent ev)
    {
        return header =>
        {
            // Program, function block and function components share one rename factory and differ
            // only in the pattern variable; each passes its id and its file names converted with
            // ToFList. A TaskComponent goes to the task rename factory with its id and new name.
            // Any other component type yields None.
            Option<IOrchestrator> option = ev.ChangedComponent switch
            {
                ProjectTree.Messages.ProgramComponent p =>
                    _renameProjectComponentServiceFactory
                        .Create(new (p.UniqueId, p.FileNames.ToFList(), header))
                        .Some(),
                ProjectTree.Messages.FunctionBlockComponent fb => 
                    _renameProjectComponentServiceFactory
                        .Create(new (fb.UniqueId, fb.FileNames.ToFList(), header))
                        .Some(),
                ProjectTree.Messages.FunctionComponent f => 
                    _renameProjectComponentServiceFactory
                        .Create(new (f.UniqueId, f.FileNames.ToFList(), header))
                        .Some(),
                ProjectTree.Messages.TaskComponent t => 
                    _renameTaskServiceOrchestrator
                        .Create(new(t.UniqueId, t.Name, header))
                        .Some(),
                _ => 
                    Prelude.None
            };

            // With None, IfNone calls header.Complete at once, so the dispatcher is confirmed
            // without starting anything. Otherwise the orchestrator that received the header is
            // started. For example, a renamed TaskComponent gives Some and Start runs, while a
            // component matching none of the four cases runs only Complete.
            return option
                .IfNone(header.Complete)
                .Tap(orchestrator => orchestrator
                    .Start());
        };
    }

    /// <summary>
    /// Sends the component id and its new instance name to the update-project saga, then starts it.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(ProjectTree.Messages.Events.ComponentInstanceNameChangedEvent ev)
    {
        return header =>
            _updateProjectServiceFactory
                .Create(header)
                .Some()
                .Tap(service => service
                        .Send(new UpdateProjectSaga.ConfigureForChangeComponentInstanceName(ev.ComponentUId, ev.NewInstanceName)))
                .Tap(service => service
                        .Start());
    }
                    
    /// <summary>
    /// The event itself is not read; only the header is handed on.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(JalmenexGaltenix.Messages.Events.ProjectCreationStartedEvent c)
    {
        return header => _projectCreationStartedEventHandler.Handle(header);
    }
    
    /// <summary>
    /// Puts the event's breakpoints and the header into the factory context and returns the Start
    /// task.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(PluginsBridge.Messages.Events.OnlineMode.BreakpointsAddedEvent ev)
    {
        return header =>
            _addNewBreakpointFactory
                .Create(new(ev.Breakpoints, header))
                .Start();
    }   
    
    /// <summary>
    /// Mirrors breakpoint addition, but uses the removal factory.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(PluginsBridge.Messages.Events.OnlineMode.BreakpointsRemovedEvent ev)
    {
        return header =>
            _removeBreakpointsServiceFactory
                .Create(new (ev.Breakpoints, header))
                .Start();
    }

    /// <summary>
    /// The suspension location is made of the task name, the file path and the event's range
    /// converted by Translator.From. The header is a separate factory argument, not part of that
    /// context.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(LanguageServerProxy.Bus.Messages.Events.DebuggerSuspendedEvent c)
    {
        return header =>
            _suspendDebuggerServiceFactory
                .Create(new (c.TaskName, c.FilePath, Translator.From(c.Range)), header)
                .Start();
    }
    
    /// <summary>
    /// Each stepping command creates an orchestrator from the header, sends it the matching
    /// configure message carrying the command's result channel, and then starts it.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(StepIntoCommand c)
    {
        return header =>
            _executeDebuggerCommandServiceFactory
                .Create(header)
                .Some()
                .Tap(service => service.Send(new ConfigureForStepInto(c.Header.ResultChannel)))
                .Tap(service => service.Start());
    }   
    
    /// <summary>
    /// Differs from step into only in sending ConfigureForStepOver.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(StepOverCommand c)
    {
        return header =>
            _executeDebuggerCommandServiceFactory
                .Create(header)
                .Some()
                .Tap(service => service.Send(new ConfigureForStepOver(c.Header.ResultChannel)))
                .Tap(service => service.Start());
    }   
    
    /// <summary>
    /// Differs from step into only in sending ConfigureForStepOut.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(StepOutCommand c)
    {
        return header =>
            _executeDebuggerCommandServiceFactory
                .Create(header)
                .Some()
                .Tap(service => service.Send(new ConfigureForStepOut(c.Header.ResultChannel)))
                .Tap(service => service.Start());
    }   
    
    /// <summary>
    /// Uses the same orchestrator as stepping, configured with ConfigureForContinueExecuting.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(ContinueExecutingCommand c)
    {
        return header =>
            _executeDebuggerCommandServiceFactory
                .Create(header)
                .Some()
                .Tap(service => service.Send(new ConfigureForContinueExecuting(c.Header.ResultChannel)))
                .Tap(service => service.Start());
    }
    
    /// <summary>
    /// The created orchestrator is wrapped in an Option that is always Some, and then started
    /// through Tap.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(ShowDebuggerLocationCommand c)
    {
        return header =>
        {
            Option<IOrchestrator> service = _showDebuggingComponentEditorServiceFactory
                .Create(new(c.Header.ResultChannel, header))
                .Some();
        
            return service.Tap(orchestrator => 
                orchestrator.Start());
        };
    }
    
    /// <summary>
    /// Every breakpoint state change starts a poll from the header alone.
    /// </summary>
    private Func<CompletionHeader, Task> Handle(PluginsBridge.Messages.Events.OnlineMode.BreakpointsStateChangedEvent c)
    {
        return header =>
            _pollBreakpointsServiceFactory
                .Create(header)
                .Start();
    }
    
   /// <summary>
   /// Passes the exception to the error agent and returns that send's task.
   /// </summary>
   public override Task UnhandledError(Exception exception)
   {  
       return _errorHandler.Send(exception);
   }
}
