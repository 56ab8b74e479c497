/*
 * One async method per saga transition; RejectSaga requires a reason, while both failure methods
 * take an optional one.
 */
using FunctionalProgramming;

// ReSharper disable once CheckNamespace
namespace AgentModel.Implementations.Saga;

internal interface ISagaState
{
    Task ContinueSaga();
    
    Task CompensateSaga();
    
    Task RejectSaga(string reason);
    
    Task CriticalCompensationFailure(Option<string> reason);
    
    Task SagaFailure(Option<string> reason);
    
    Task CompleteSaga();
}
