/*
 * Requests a save when the project is modified, carrying a SaveAction callback that takes a
 * boolean; only this assembly can create it.
 */
using System;
using System.Threading.Tasks;

namespace Application.Messages.ProjectTree
{
    public sealed class SaveProjectIfModified
    {
        internal SaveProjectIfModified(Func<bool, Task> saveAction) =>
            SaveAction = saveAction;

        public Func<bool, Task> SaveAction { get; }
    }
}
