/*
 * Builds and runs a two-step saga that imports tags into a slave device from a configurator device
 * the user picks. The factory holds the shared dependencies and combines them with a per-request
 * context. The first step asks the project-tree presenter to show a selection view. A chosen
 * device id is stored and the saga continues, while no choice rejects it. The second step sends an
 * import command with a one-shot reply channel. Every ending completes the context's header.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using Application.Messages.ProjectTree;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;
using static FunctionalProgramming.Prelude;
using Commands = ProjectTree.Messages.Commands;

namespace Application
{
	/// <summary>
	/// Each Create call returns a new orchestrator, so the stored device choice belongs to one
	/// import run only.
	/// </summary>
	internal sealed class ImportTagsOrchestratorFactory : IImportTagsOrchestratorFactory
	{
		private readonly IAgent<Exception> _errorHandler;
		private readonly IAgent<LogMessage> _logger;
		private readonly IMessageBus _messageBus;
		private readonly IReturnAddress _returnAddress;


		public ImportTagsOrchestratorFactory(IAgent<Exception> errorHandler, IAgent<LogMessage> logger, IMessageBus messageBus, IReturnAddress returnAddress)
		{
			_errorHandler = errorHandler;
			_logger = logger;
			_messageBus = messageBus;
			_returnAddress = returnAddress;
		}
		public IOrchestrator Create(ImportTagsContext context) => new ImportTagsService(_errorHandler, _logger, _messageBus, _returnAddress, context);
	}

	/// <summary>
	/// Per-request input that stays fixed for the whole run: the presenter that shows the selection
	/// view, the target device, the plugin and the header completed at the end.
	/// </summary>
	public readonly struct ImportTagsContext
	{
		public ImportTagsContext(IAgent projectTreePresenter, Guid slaveDeviceComponentUId, Urn pluginUrn, CompletionHeader header)
		{
			ProjectTreePresenter = projectTreePresenter;
			SlaveDeviceComponentUId = slaveDeviceComponentUId;
			PluginUrn = pluginUrn;
			Header = header;
		}

		public IAgent ProjectTreePresenter { get; }
		public Guid SlaveDeviceComponentUId { get; }
		public Urn PluginUrn { get; }
		public CompletionHeader Header { get; }
	}

	internal sealed class ImportTagsService : Orchestrator
	{
		private readonly IMessageBus _messageBus;
		private readonly IReturnAddress _returnAddress;
		private readonly ImportTagsContext _context;

		/// <summary>
		/// Stays empty until the selection callback stores a Guid. ImportTags unwraps it, so that
		/// step must run after the selection step.
		/// </summary>
		private Option<Guid> _configuratorDeviceComponentUId;

		public ImportTagsService(
			IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IMessageBus messageBus, IReturnAddress returnAddress, ImportTagsContext context) : base(errorHandler, logAgent)
		{
			_messageBus = messageBus;
			_returnAddress = returnAddress;
			_context = context;
			// The registration order is the run order: the user selects a device first, and only
			// then is the import sent.
			AddReadOnlyStep("ShowSelectConfiguratorDeviceView", ShowSelectConfiguratorDeviceView);
			AddPivotingStep("ImportTags", ImportTags);

		}

		private Task ShowSelectConfiguratorDeviceView() => _context.ProjectTreePresenter.Send(new ShowConfiguratorDeviceSelectionView(onClosed : selectedDeviceUId => selectedDeviceUId.Match(
			guid => Task.CompletedTask.Then(() => _configuratorDeviceComponentUId = guid).Then(ContinueSaga),
			() => RejectSaga("User choice"))));


		/// <summary>
		/// The reply channel takes a single message: a failed ImportTagsResult ends the saga as a
		/// failure, and any other result continues it.
		/// </summary>
		private Task ImportTags() => Some(Fun<ImportTagsResult, Task>(result => result.IsFailure ? SagaFailure() : ContinueSaga()))
			.Map(handler => _returnAddress.CreateSingleMessageChannel(handler))
			.Map(channel => _returnAddress.CreateHeader(channel))
			.Map(header => new Commands.ImportTagsCommand(header, _context.SlaveDeviceComponentUId, _configuratorDeviceComponentUId.Unwrap(), _context.PluginUrn))
			.Tap(command => _messageBus.Send(command));

		/// <summary>
		/// Completed, failed and rejected runs all complete the same context header, so the caller
		/// sees an end whatever the outcome.
		/// </summary>
		protected override Task OnSagaCompleted() => Task.CompletedTask.Then(() => _context.Header.Complete());
		protected override Task OnSagaFailed() => Task.CompletedTask.Then(() => _context.Header.Complete());
		protected override Task OnSagaRejected() => Task.CompletedTask.Then(() => _context.Header.Complete());
	}
}
