/*
 * Header carrying the unsaved tabs to be saved before a project action. It also holds an OnSaved
 * callback and an OnCancelled callback, so the caller can continue either way.
 */
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace Application.Messages.Headers
{
    public sealed class ProjectPreviousSavingHeader
    {
        public ProjectPreviousSavingHeader(FList<TabData> unsavedTabs, Func<Task> onSaved, Func<Task> onCancelled)
        {
            UnsavedTabs = unsavedTabs;
            OnSaved = onSaved;
            OnCancelled = onCancelled;
        }

        public FList<TabData> UnsavedTabs { get; }

        public Func<Task> OnSaved { get; }

        public Func<Task> OnCancelled { get; }
    }
}
