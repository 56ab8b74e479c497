/*
 * Asks for the new-project view to be shown, offering the given immutable list of device names.
 */
using System.Collections.Immutable;

namespace Application.Messages
{
    public sealed class ShowNewProjectView
    {
        public ShowNewProjectView(IImmutableList<string> deviceNames)
        {
            DeviceNames = deviceNames;
        }

        public IImmutableList<string> DeviceNames { get; }
    }
}
