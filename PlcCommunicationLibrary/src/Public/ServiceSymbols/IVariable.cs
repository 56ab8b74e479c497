/*
 * A PLC variable as the symbol tables describe it; TypeLength is the size of its value in bytes.
 */
namespace PlcCommunicationLibrary.Public.ServiceSymbols;

public interface IVariable
{
    ulong TypeLength { get; }
}
