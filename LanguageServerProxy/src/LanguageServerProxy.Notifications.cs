/*
 * The proxy as the main kernel sees it, and its notification helpers. [CoreService] makes
 * MicroKernel bind the agent as a singleton to IAgent<ILanguageServerMessage> (and its other
 * interfaces), the only binding of that interface. SendNotifyMessage sends a notification through
 * CommonInvoker, which tracks it for its time-to-live and runs the callbacks; SendNotification
 * builds the notification for a method and its parameters and sends it without waiting.
 */
using FunctionalProgramming;
using LanguageServerProxy.LanguageServerProtocol;
using MicroKernel;
using static FunctionalProgramming.Prelude;

namespace LanguageServerProxy;

[CoreService]
internal partial class LanguageServerProxy
{
    private Task SendNotifyMessage(
        NotificationMessage message,
        ILanguageServerProcess process,
        Func<Task>? onFailure = null,
        Func<Task>? onSuccess = null) =>
        CommonInvoker(process, message, onSuccess, onFailure);

    private Option<Unit> SendNotification(ILanguageServerProcess process, string method, object? parameters) =>
        Some().Tap(unit => { var sending = SendNotifyMessage(CreateNotificationMessage(method, parameters), process); });
}
