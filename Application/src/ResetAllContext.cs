/*
 * Passes the main presenter and a Trigger to a reset saga. OpenProjectOrchestrator fills the
 * trigger with ContinueSaga, SagaFailure and an infinite timeout.
 */
using AgentModel;
using AgentModel.Contract;

namespace Application;

public readonly struct ResetAllContext
{
    public IAgent MainPresenter { get; }
    
    public Trigger Trigger { get; }

    public ResetAllContext(IAgent mainPresenter, Trigger trigger)
    {
        MainPresenter = mainPresenter;
        Trigger = trigger;
    }
}
