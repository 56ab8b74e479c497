/*
 * The session's symbols service; it keeps the session it belongs to.
 */
using PlcCommunicationLibrary.Domain;

namespace PlcCommunicationLibrary.Public.ServiceSymbols;

internal sealed class SymbolsService(PlcCommunicationSession session) : ISymbolsRoot
{
    private PlcCommunicationSession Session { get; } = session;
}
