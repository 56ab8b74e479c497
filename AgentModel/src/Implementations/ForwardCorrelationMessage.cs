/*
 * Message carrying a handler that takes a CompletionHeader, plus the correlation ids it applies to
 * as an immutable array. The base gets a fresh header and the time-to-live, which is -1 by
 * default.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using AgentModel.Messages;

namespace AgentModel.Implementations;

internal class ForwardCorrelationMessage : Message<CompletionHeader>
{
    internal ForwardCorrelationMessage(Func<CompletionHeader, Task> handle, ImmutableArray<Guid> correlationIds, int timeToLive = -1) : 
        base(new CompletionHeader(), timeToLive)
    {
        Handle = handle;
        CorrelationIds = correlationIds;
    }

    internal Func<CompletionHeader, Task> Handle { get; }

    internal ImmutableArray<Guid> CorrelationIds { get; }

    public override string ToString()
        => $"ForwardCorrelationMessage [TargetType={Handle.Target?.GetType().FullName ?? "static"}, MethodName={Handle.Method?.Name ?? "unknown"}]";
}

internal class ForwardCorrelationMessage<TMessage> : ForwardCorrelationMessage
{
    internal ForwardCorrelationMessage(Func<CompletionHeader, Task> handle, ImmutableArray<Guid> correlationIds, int timeToLive = -1) : 
        base(handle, correlationIds, timeToLive)
    {
    }

    /// <summary>
    /// Prints the closed generic type name, which includes the TMessage argument.
    /// </summary>
    public override string ToString()
        => GetType().FullName;
}
