/*
 * Contract that returns a remove-component service bound to a context and a project tree
 * presenter.
 */
using AgentModel.Contract;

namespace Application;

public interface IRemoveComponentOrchestratorFactory
{
    IRemoveComponentService Create(RemoveComponentContext context, IAgent projectTreePresenter);
}
