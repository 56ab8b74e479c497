/*
 * Runs a three-step saga that shows where the debugger stopped. It asks the session repository for
 * the current debugging component, opens that component's editor tab, then sends a command to mark
 * the debugger location for the component's plugin. Each command reply arrives on a single-message
 * channel whose handler either advances or fails the saga, so the steps run strictly one after
 * another and the later steps can read the component the first step stored. The outcome is
 * reported exactly once on the context's return channel, and only then is the header completed.
 */
using System;
using System.Threading.Tasks;

using FunctionalProgramming;

using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;

using MessageBus;

using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Messages.CommandResults;
using OnlineMode.Application.Domain.Session;

using JalmenexGaltenix.Messages.Commands;
using JalmenexGaltenix.Messages.CommandResults;

using PluginsBridge.Messages.Commands;

using Messages = OnlineMode.Application.Messages;


namespace OnlineMode.Application;


/// <summary>
/// Holds what one request needs: the channel the result goes back on and the header to complete
/// when the saga ends.
/// </summary>
public readonly struct ShowDebuggerLocationContext
{
  public IMessageChannel<ShowDebuggerLocationResult> ReturnChannel { get; }
  public CompletionHeader Header { get; }

  public ShowDebuggerLocationContext(
    IMessageChannel<ShowDebuggerLocationResult> returnChannel,
    CompletionHeader header)
  {
    ReturnChannel = returnChannel;
    Header = header;
  }
}


internal sealed class ShowDebuggerLocationService
  : Orchestrator
{
  private readonly IRepositoryAgent<Session> _sessionRepository;
  private readonly IMessageBus _messageBus;
  private readonly IReturnAddress _returnAddress;
  private readonly ShowDebuggerLocationContext _context;

  /// <summary>
  /// Stays None until LoadDebuggingComponent succeeds. OpenEditor and ShowDebuggerLocation both
  /// read it.
  /// </summary>
  private Option<DebuggingComponent> _debuggingComponent;

  public ShowDebuggerLocationService(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Session> sessionRepository,
    IMessageBus messageBus,
    IReturnAddress returnAddress,
    ShowDebuggerLocationContext context)
    : base(errorHandler, logAgent)
  {
    _sessionRepository = sessionRepository;
    _messageBus = messageBus;
    _returnAddress = returnAddress;
    _context = context;

    // The load step has to be registered first because the two steps after it read
    // _debuggingComponent.
    AddReadOnlyStep("LoadDebuggingComponent", LoadDebuggingComponent);
    AddRepeatableStep("OpenEditor", OpenEditor);
    AddRepeatableStep("ShowDebuggerLocation", ShowDebuggerLocation);
  }

  private Task ShowDebuggerLocation()
  {
    // The reply handler continues the saga on success and calls SagaFailure otherwise. That makes
    // the saga end once the location has been shown.
    var command = new ShowDebuggerLocationCommand(_returnAddress.CreateSingleMessageChannel<PluginsBridge.Messages.CommandResults.ShowDebuggerLocationResult>(r => r.Handle(ContinueSaga, SagaFailure)))
    {
      PluginUrn = _debuggingComponent.Unwrap().PluginUrn
    };

    return _messageBus.Send(command);
  }

  /// <summary>
  /// When the session has no current debugging component, this step throws
  /// InvalidOperationException. Otherwise it stores the component before calling ContinueSaga, so
  /// the next step already sees it.
  /// </summary>
  private Task LoadDebuggingComponent() =>
    _sessionRepository
      .Ask<Option<DebuggingComponent>>(new Messages::SessionRepository.LoadCurrentDebuggingComponent())
      .Then(debuggingComponentOption => debuggingComponentOption
        .ThrowIfNone<InvalidOperationException>()
        .Tap(component => (_debuggingComponent = component).AsTask().Then(ContinueSaga)));

  private Task OpenEditor() =>
    _debuggingComponent
      .ThrowIfNone<InvalidOperationException>()
      .Tap(component =>
      {
        var command = new OpenComponentEditorTabCommand(
          _returnAddress.CreateSingleMessageChannel<OpenComponentEditorTabResult>(r => r.Handle(ContinueSaga, SagaFailure)),
          component.PluginUrn,
          component.ComponentUId);

        return _messageBus.Send(command);
      });

  /// <summary>
  /// The result's flag is false on completion and true on failure. The header is completed only
  /// after the result has been sent.
  /// </summary>
  protected override Task OnSagaCompleted() =>
    _context.ReturnChannel
      .Send(new ShowDebuggerLocationResult(false))
      .Then(() => _context.Header.Complete());

  protected override Task OnSagaFailed() =>
    _context.ReturnChannel
      .Send(new ShowDebuggerLocationResult(true))
     .Then(() => _context.Header.Complete());
}
