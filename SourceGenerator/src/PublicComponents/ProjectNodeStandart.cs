/*
 * Instanced node that also carries its own list of properties.
 */
using System.Collections.Generic;

namespace SourceGenerator.PublicComponents
{
    public class ProjectNodeStandart : ProjectNodeContainerInstanced
    {
        public IReadOnlyCollection<BaseProperty> Properties { get; init; }
    }

}
