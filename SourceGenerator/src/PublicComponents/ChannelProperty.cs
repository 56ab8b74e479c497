/*
 * Property holding nested sub-properties, which may be channels, and a default value.
 */
using System.Collections.Generic;

namespace SourceGenerator.PublicComponents;

public class ChannelProperty : BaseProperty
{

    public IReadOnlyCollection<BaseProperty> SubProperties { get; init; }
    public string DefaultValue { get; init; }

}
