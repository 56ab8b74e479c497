/*
 * One variable or field of the PLC's symbol tables. A top-level variable (no owner) is known by
 * its Id and has Position 0; a field gets its owner's Id and the position given to it, so Id and
 * Position together name it and GetChild finds a field of a variable by its position.
 */
using PlcCommunicationLibrary.Public.ServiceSymbols;

namespace PlcCommunicationLibrary.Domain.ServiceSymbols;

internal sealed class SymbolVariable : IVariable
{
    private readonly BaseSymbolRoot _root;

    public SymbolVariable(BaseSymbolRoot root, SymbolVariable? owner, byte areaId, ulong idOrPosition, ulong typeId,
        ulong size, ulong countFields, byte kind, byte stringEncoding, string name, string type)
    {
        _root = root;
        Owner = owner;
        Id = owner?.Id ?? idOrPosition;
        Position = owner is null ? 0 : idOrPosition;
        TypeLength = size;
    }

    public ulong Id { get; }

    public ulong Position { get; }

    public SymbolVariable? Owner { get; }

    public ulong TypeLength { get; }

    /// <summary>
    /// The field of this variable (at any depth) at the given position, among the fields decoded
    /// so far; null when it is not known.
    /// </summary>
    public Task<IVariable?> GetChild(ulong position, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        return Task.FromResult<IVariable?>(_root.Variables.FirstOrDefault(x => x.Owner is not null && x.Id == Id && x.Position == position));
    }
}
