/*
 * The raw value of one variable, as read from or written to the PLC.
 */
namespace PlcCommunicationLibrary.Public.ServiceSymbols;

public sealed class VariableValue
{
    public required IVariable Variable { get; init; }
    public required byte[] Buffer { get; init; }
}
