/*
 * The symbol calls of a connection to the PLC. None is made yet, so it has no members.
 */
namespace PlcCommunicationLibrary.Domain.ServiceSymbols;

internal interface IBaseSymbolsRoot
{
}
