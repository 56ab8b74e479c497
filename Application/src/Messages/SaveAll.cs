/*
 * Two requests to save open documents that have unsaved changes. Each carries the list of unsaved
 * tabs and an OnSaved callback. The confirmation variant also carries the main presenter agent and
 * an OnCancelled callback, so a handler can end either way.
 */
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace Application.Messages
{
    public class SaveUnsavedTabs
    {
        public SaveUnsavedTabs(FList<TabData> unsavedTabs, Func<Task> onSaved)
        {
            UnsavedTabs = unsavedTabs;
            OnSaved = onSaved;
        }

        public FList<TabData> UnsavedTabs { get; }

        public Func<Task> OnSaved { get; }
    }

    public class SaveUnsavedTabsWithConfirmation
    {
        public SaveUnsavedTabsWithConfirmation(FList<TabData> unsavedTabs,
            AgentModel.Contract.IAgent mainPresenter, Func<Task> onSaved, Func<Task> onCancelled)
        {
            MainPresenter = mainPresenter;
            UnsavedTabs = unsavedTabs;
            OnSaved = onSaved;
            OnCancelled = onCancelled;
        }

        public FList<TabData> UnsavedTabs { get; }

        public AgentModel.Contract.IAgent MainPresenter { get; }

        public Func<Task> OnSaved { get; }

        public Func<Task> OnCancelled { get; }
    }
}
