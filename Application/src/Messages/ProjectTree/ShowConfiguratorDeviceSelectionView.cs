/*
 * Asks for the device selection view to be shown; OnClosed receives the chosen device id, or None
 * when no device is chosen.
 */
using AgentModel.Contract;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace Application.Messages.ProjectTree
{
    public sealed class ShowConfiguratorDeviceSelectionView
    {
        internal ShowConfiguratorDeviceSelectionView(Func<Option<Guid>, Task> onClosed)
        {
            OnClosed = onClosed;
        }

        public Func<Option<Guid>, Task> OnClosed { get; }
    }
}
