/*
 * The session's access to the PLC's symbols (variables). No symbol call is made by the library's
 * users yet, so it has no members.
 */
namespace PlcCommunicationLibrary.Public.ServiceSymbols;

public interface ISymbolsRoot
{
}
