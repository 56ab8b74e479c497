/*
 * Carries the loaded application component data as an immutable array, stored as given in a plain
 * immutable message.
 */
using Application.BoundaryObjects;
using System.Collections.Immutable;

namespace Application.Messages
{
    public sealed class ApplicationInfoLoaded
    {
        public ImmutableArray<ApplicationComponentData> ComponentsInfo { get; }

        public ApplicationInfoLoaded(ImmutableArray<ApplicationComponentData> componentsInfo)
        {
            ComponentsInfo = componentsInfo;
        }
    }
}
