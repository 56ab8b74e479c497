/*
 * Requests program code by unique id; the internal constructor limits creation to this assembly.
 */
using System;

namespace Application.Messages.ProjectTree
{
    public sealed class LoadProgramCodeByUniqueId
    {
        internal LoadProgramCodeByUniqueId(Guid uniqueId)
        {
            UniqueId = uniqueId;
        }

        public Guid UniqueId { get; }
    }
}
