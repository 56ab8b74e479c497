/*
 * Holds the standard components the plug-in has loaded, by component id; GetComponent answers
 * None for a component not loaded yet.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using StandardComponentEditor.Application;
using StandardComponentEditor.Application.Domain.Component;

namespace StandardComponentEditor.DAL;

internal sealed class ComponentRepository : RepositoryAgent<Component, Guid>
{
    private readonly Dictionary<Guid, Component> _components = new();

    public ComponentRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        RegisterHandler<PutComponent>(c => _components[c.Component.UniqueId] = c.Component);
        RegisterHandler<ForgetAllComponents>(_ => _components.Clear());
        RegisterAskHandler<GetComponent, Option<Component>>(q =>
            _components.TryGetValue(q.ComponentUId, out var component) ? component : Prelude.None);
    }
}
