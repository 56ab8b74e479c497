/*
 * Internal command passing a Unit success callback, and null as the failure callback, to its base.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Messages
{
    internal class ResetRepository : Command<Unit>
    {
        internal ResetRepository(Func<Unit, Task> onSuccess) : base(onSuccess, null)
        {
        }
    }
}
