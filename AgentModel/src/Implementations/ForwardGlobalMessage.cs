/*
 * Message carrying a handler delegate that takes a CompletionHeader. The base receives a fresh
 * header and the time-to-live, which is -1 by default. The generic subclass only changes ToString
 * to print its closed type name.
 */
using System;
using System.Threading.Tasks;
using AgentModel.Messages;

namespace AgentModel.Implementations;

internal class ForwardGlobalMessage : Message<CompletionHeader>
{
    internal ForwardGlobalMessage(Func<CompletionHeader, Task> handle, int timeToLive = -1) : 
        base(new CompletionHeader(), timeToLive)
    {
        Handle = handle;
    }

    internal Func<CompletionHeader, Task> Handle { get; }

    public override string ToString()
        => $"ForwardGlobalMessage [TargetType={Handle.Target?.GetType().FullName ?? "static"}, MethodName={Handle.Method?.Name ?? "unknown"}]";
}

internal class ForwardGlobalMessage<TMessage> : ForwardGlobalMessage
{
    internal ForwardGlobalMessage(Func<CompletionHeader, Task> handle, int timeToLive = -1) : base(handle, timeToLive)
    {
    }

    public override string ToString()
        => GetType().FullName;
}
