/*
 * Handed to the plug-ins when polling the device could not start; holds the error and the
 * connection it was tried with.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class StartPollingFailedEvent : Event
{
    public string ErrorMessage { get; init; }

    public string ErrorTitle { get; init; }

    public string IpAddress { get; init; }

    public string Login { get; init; }

    public string Password { get; init; }

    public string Port { get; init; }
}
