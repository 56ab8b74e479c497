/*
 * Request to load application component data; the handler delivers the result by calling the
 * stored OnLoaded callback with an immutable array.
 */
using Application.BoundaryObjects;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Application.Messages
{
    public sealed class LoadApplicationInfo
    {
        public Func<ImmutableArray<ApplicationComponentData>, Task> OnLoaded { get; }

        public LoadApplicationInfo(Func<ImmutableArray<ApplicationComponentData>, Task> onLoaded)
        {
            OnLoaded = onLoaded;
        }
    }
}
