/*
 * Holds at most one online debugging session as a snapshot inside a message-driven agent,
 * answering query messages with values taken from that snapshot and handling commands that replace
 * or clear it. Queries read the snapshot directly or wrap it in a Session to look up variables.
 * Updates rebuild a Session from the snapshot, apply the caller's change, store a new snapshot and
 * forward the recorded events. Creation and removal notify an optional handler with SessionCreated
 * or SessionRemoved.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using OnlineMode.Application.Domain;
using OnlineMode.Application.Domain.Events;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Messages;
using static FunctionalProgramming.Prelude;
using Variable = OnlineMode.Application.Domain.Session.Variable;

namespace OnlineMode.Application.DAL;

class SessionRepository : RepositoryAgent<Domain.Session.Session, int>
{
    /// <summary>
    /// None means no session is active; every command swaps the whole value.
    /// </summary>
    private Option<SessionSnapshot> _session;
    /// <summary>
    /// Kept here as well as in the base so that update and remove can report their own failures to
    /// it.
    /// </summary>
    private readonly IAgent<Exception> _errorHandler;

    public SessionRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) :
        base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        // Each message type gets its own Handle overload; the ask handlers return their result to
        // the asker, while the others answer only through callbacks.
        RegisterAskHandler<Messages.SessionRepository.LoadPollingVariables, FList<Domain.Session.Variable>>(Handle);
        RegisterAskHandler<Messages.SessionRepository.LoadSessionId, Option<int>>(Handle);
        RegisterAskHandler<Messages.SessionRepository.LoadVariableById, Option<Domain.Session.Variable>>(Handle);
        RegisterAskHandler<Messages.SessionRepository.LoadVariablesWithPreparedValue, FList<Domain.Session.Variable>>(Handle);
        RegisterAskHandler<Messages.SessionRepository.LoadForcedVariableHashes, FList<string>>(Handle);
        RegisterAskHandler<Messages.SessionRepository.LoadSession, Option<Domain.Session.Session>>(Handle);
        RegisterAskHandler<Messages.SessionRepository.LoadCurrentDebuggingComponent, Option<DebuggingComponent>>(Handle);
        RegisterAskHandler<Messages.SessionRepository.LoadVariables, FList<Domain.Session.Variable>>(Handle);
        RegisterHandler<Messages.SessionRepository.CreateNewSession>(Handle);
        RegisterHandler<Messages.SessionRepository.UpdateSession>(Handle);
        RegisterHandler<Messages.SessionRepository.RemoveSession>(Handle);
        RegisterHandler<Messages.ResetRepository>(Handle);
    }

    /// <summary>
    /// Clears the session without sending SessionRemoved, unlike RemoveSession.
    /// </summary>
    private Task Handle(ResetRepository c)
    {
        return Task.CompletedTask
            .Then(() => _session = None)
            .Then(() => c.OnSuccess(Unit.Default));
    }
    
    private FList<Domain.Session.Variable> Handle(Messages.SessionRepository.LoadPollingVariables c)
    {
        // Throws InvalidOperationException both when no session exists and when the asked id
        // differs, e.g. asking for session 7 while session 3 is held. Keeps only the variables
        // whose VariableId appears in PollingVariableUIds, in their stored order.
        return _session
            .Where(snapshot => snapshot.UniqueId == c.SessionId)
            .ThrowIfNone<InvalidOperationException>()
            .Map(snapshot => snapshot.Variables.Choose(variable =>
                snapshot.PollingVariableUIds.Contains(variable.VariableId) ? Some(variable) : None))
            .Unwrap();
    }
    
    private FList<Domain.Session.Variable> Handle(Messages.SessionRepository.LoadVariablesWithPreparedValue b)
    {
        // Does not compare session ids; any held session answers.
        return _session
            .ThrowIfNone<InvalidOperationException>()
            .Map(snapshot => snapshot.Variables.Choose(variable =>
                variable.PreparedValue.Equals(None) ? None : Some(variable)))
            .Unwrap();
    }
    
    private FList<string> Handle(Messages.SessionRepository.LoadForcedVariableHashes b)
    {
        return _session
            .ThrowIfNone<InvalidOperationException>()
            .Map(snapshot => snapshot.ForcedOnDeviceVariableHashes)
            .Unwrap();
    }

    /// <summary>
    /// Returns None instead of throwing when no session exists, as LoadSession does.
    /// </summary>
    private Option<int> Handle(Messages.SessionRepository.LoadSessionId b)
    {
        return _session.Map(s => s.UniqueId);
    }

    private Option<Domain.Session.Session> Handle(Messages.SessionRepository.LoadSession b)
    {
        return _session.Map(s => new Domain.Session.Session(s));
    }

    /// <summary>
    /// No session throws, but an unknown variable id yields None.
    /// </summary>
    private Option<Domain.Session.Variable> Handle(Messages.SessionRepository.LoadVariableById c)
    {
        return _session
            .ThrowIfNone<InvalidOperationException>()
            .Bind(snapshot => new Domain.Session.Session(snapshot).FindVariableById(c.VariableId));
    }

    private Option<DebuggingComponent> Handle(Messages.SessionRepository.LoadCurrentDebuggingComponent b)
    {
        return _session
            .ThrowIfNone<InvalidOperationException>()
            .Bind(snapshot => snapshot.CurrentDebuggingComponent);
    }

    private Task Handle(Messages.SessionRepository.UpdateSession c)
    {
        // TryCatch catches both the missing-session exception and anything UpdateFunc throws. The
        // stored snapshot changes only in the success branch, so a failed update leaves the old
        // state in place. Events are sent only after the new snapshot is stored.
        return TryCatch(() => _session
                .ThrowIfNone<InvalidOperationException>()
                .Map(snapshot => new Domain.Session.Session(snapshot))
                .Tap(session => c.UpdateFunc(session))
                .Unwrap())
            .Match(
                session => Task.CompletedTask
                    .Then(() => _session = session.CreateSnapshot())
                    .Then(() => c.Handler.Tap(handler => handler.SendAllRecordedEvents(session)))
                    .Then(() => c.OnSuccess(Unit.Default)), 
                ex => _errorHandler.Send(ex)
                    .Then(() => c.OnFailure()));
    }

    /// <summary>
    /// With no session, an InvalidOperationException goes to the error handler and OnFailure runs
    /// if set. Otherwise the snapshot is cleared first, then SessionRemoved carries the old id,
    /// then OnSuccess runs.
    /// </summary>
    private Task Handle(Messages.SessionRepository.RemoveSession c)
    {
        return _session
            .IfNone(async () =>
            {
                await _errorHandler.Send(new InvalidOperationException());
                await c.OnFailure.AsOption().Tap(func => func.Invoke());
            })
            .Map(snapshot => snapshot.UniqueId)
            .Tap(_ => _session = None)
            .Tap(sessionId => c.Handler.Tap(handler => handler.Send(new SessionRemoved(sessionId))))
            .Tap(_ => c.OnSuccess.AsOption().Tap(func => func.Invoke()))
            .Ignore();
    }

    /// <summary>
    /// Overwrites any existing session without a removal event; the new one starts with empty lists
    /// and no optional values, and no success callback is invoked.
    /// </summary>
    private Task Handle(Messages.SessionRepository.CreateNewSession c)
    {
        return Task.CompletedTask
            .Then(() => _session = new SessionSnapshot(c.SessionId, FList.Empty,
                FList.Empty, FList.Empty, FList.Empty,
                None, None))
            .Then(() => c.Handler.Tap(handler => handler.Send(new SessionCreated(c.SessionId))));
    }

    private FList<Domain.Session.Variable> Handle(Messages.SessionRepository.LoadVariables c)
    {
        // Uses the same id check as LoadPollingVariables, so a mismatched id throws.
        return _session
            .Where(snapshot => snapshot.UniqueId == c.SessionId)
            .ThrowIfNone<InvalidOperationException>()
            .Map(snapshot => snapshot.Variables)
            .Unwrap();
    }
}
