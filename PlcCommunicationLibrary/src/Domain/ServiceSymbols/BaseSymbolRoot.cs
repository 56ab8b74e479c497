/*
 * The symbols of one connection: the variables decoded so far from the PLC's symbol tables
 * (CastleReflexiaToVariblesAndFields adds to this list), in which a variable finds its fields.
 */
namespace PlcCommunicationLibrary.Domain.ServiceSymbols;

internal class BaseSymbolRoot(IBasePLCCommunicationSession session) : IBaseSymbolsRoot
{
    public IBasePLCCommunicationSession Session { get; } = session;

    /// <summary>
    /// A field, so the converter's readers can take it by ref.
    /// </summary>
    public List<SymbolVariable> Variables = [];
}
