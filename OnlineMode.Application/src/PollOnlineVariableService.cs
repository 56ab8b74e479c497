/*
 * Loads the session's polling variables and, when there is at least one and some component channel
 * is still open, sends one value request to the language server for all of them. Each value that
 * comes back is matched to its polling variable by hash and written to that component's channel. A
 * count-based trigger shared by the callbacks completes a TaskCompletionSource after a given
 * number of signals, and the returned task waits on it. If nothing can be requested, the returned
 * task completes without sending anything.
 */
using EditorModule.Messages.OnlineMode;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace OnlineMode.Application;

using System.Threading.Channels;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using Domain.Session;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using Messages.SessionRepository;

internal sealed class PollOnlineVariableService : IPollOnlineVariableService
{
    private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
    private readonly IRepositoryAgent<Session> _sessionRepository;
	
    public PollOnlineVariableService(IAgent<ILanguageServerMessage> lspDispatcher, IRepositoryAgent<Session> sessionRepository)
    {
	    _lspDispatcher = lspDispatcher;
	    _sessionRepository = sessionRepository;
    }
    
    /// <summary>
    /// The trigger's count equals the number of polling variables. For example, with 3 variables it
    /// takes three Signal calls before tcs.TrySetResult runs and the awaited task finishes.
    /// </summary>
    public Task PollVariables(int sessionId, Dictionary<Guid, Channel<OnlineVariable>> variableChannels) =>
        _sessionRepository.Ask<FList<Variable>>(new LoadPollingVariables(sessionId)).AsOption()
		.Where(pollingVariables => CanRequestValues(pollingVariables, variableChannels))
		.Tap(pollingVariables => Some(new TaskCompletionSource()).Map(tcs => (pollingVariables, tcs, trigger: Trigger.CreateByCount(pollingVariables.Count(), () => Task.CompletedTask.Then(tcs.TrySetResult)))).Tap(tuple =>
		{
			// The returned task first waits for the send itself and then for tcs.Task, so the
			// caller resumes only after the trigger has fired.
			var commandSend = _lspDispatcher.Send(new RequestOnlineVariableValues
			{
                SessionId = sessionId, VariableHashes = [..tuple.pollingVariables.Select(v => v.Hash)],
                OnSuccess = variable => HandleVariableValueReceived(variable, tuple.pollingVariables, variableChannels, tuple.trigger),
                OnFailure = () => Task.WhenAll(tuple.pollingVariables.Select(_ => tuple.trigger.Signal()))
			});

			return commandSend.Then(() => tuple.tcs.Task);
		}))
		.Ignore();

    /// <summary>
    /// Matches by ordinal hash. SingleOrDefault throws if two polling variables share a hash. A
    /// value is dropped when there is no matching variable, when its component has no channel, or
    /// when that channel's reader has completed.
    /// </summary>
    private static Task HandleVariableValueReceived(VariableItem variable, FList<Variable> pollingVariables, Dictionary<Guid, Channel<OnlineVariable>> variableChannels, CompletionTrigger trigger) =>
        pollingVariables.SingleOrDefault(p => string.Equals(variable.Hash, p.Hash, StringComparison.Ordinal))
            .AsOption().Map(polling => (polling, GetVariableValue(variable), variableChannels.GetValueOrNone(polling.ComponentUId)))
            .Where(tuple => !tuple.Item3.Equals(None))
            .Map(tuple => (tuple.polling, tuple.Item2, tuple.Item3.Unwrap()))
            .Where(tuple => !tuple.Item3.Reader.Completion.IsCompleted)
            .Tap(tuple =>
                tuple.Item3.Writer.WriteAsync(new OnlineVariable
                {
                    ComponentUId = tuple.polling.ComponentUId, Value = tuple.Item2,
                    VariableName = variable.Label, TypeName = variable.Detail, UniqueId = tuple.polling.VariableId,
                    VariableHash = tuple.polling.Hash, HasChildren = variable.Children.GetValueOrDefault(),
                    OwnerUId = tuple.polling.OwnerUId, IsForced = !string.IsNullOrWhiteSpace(variable.FixValue),
                    HasValue = variable.Writable.GetValueOrDefault()
                }).AsTask())
            .MatchAll(() => trigger.Signal());

    /// <summary>
    /// Returns the raw value only when Readable is true. If Readable is false or unset, or Value is
    /// null, it returns an empty string.
    /// </summary>
    private static string GetVariableValue(VariableItem variable) =>
        variable.Readable.AsOption().Match(isReadable => isReadable ? variable.Value ?? string.Empty : string.Empty, () => string.Empty);

    /// <summary>
    /// Returns false for an empty variable list or when every channel's reader has completed, which
    /// skips the request entirely.
    /// </summary>
    private static bool CanRequestValues(FList<Variable> variables, Dictionary<Guid, Channel<OnlineVariable>> variableChannels) => !variables.IsEmpty && variableChannels.Any(channel => !channel.Value.Reader.Completion.IsCompleted);
}
