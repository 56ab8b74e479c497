/*
 * The session's hot-reload service; it keeps the session it belongs to.
 */
using PlcCommunicationLibrary.Domain;

namespace PlcCommunicationLibrary.Public.ServiceHotReload;

internal sealed class HotReloadService(PlcCommunicationSession session) : IHotReloadService
{
    private PlcCommunicationSession Session { get; } = session;
}
