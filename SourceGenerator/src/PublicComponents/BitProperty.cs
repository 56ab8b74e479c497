/*
 * Property that also records a bit number.
 */
namespace SourceGenerator.PublicComponents;
public class BitProperty : BaseProperty
{
    public int BitNumber { get; init; }
}
