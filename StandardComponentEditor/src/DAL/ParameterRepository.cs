/*
 * Holds the parameters of the loaded components, in the order of the target's channels. Changes
 * run inside the repository one at a time (ChangeParameter for one parameter, ChangeParameters for
 * all of a component's).
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using StandardComponentEditor.Application;
using StandardComponentEditor.Application.Domain.Parameter;

namespace StandardComponentEditor.DAL;

internal sealed class ParameterRepository : RepositoryAgent<Parameter, Guid>
{
    private readonly Dictionary<Guid, ImmutableArray<Parameter>> _byComponent = new();
    private readonly Dictionary<Guid, Parameter> _parameters = new();

    public ParameterRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        RegisterHandler<PutParameters>(Handle);
        RegisterHandler<ChangeParameter>(c =>
        {
            if (_parameters.TryGetValue(c.ParameterUId, out var parameter))
                c.Change(parameter);
        });
        RegisterHandler<ChangeParameters>(c =>
        {
            foreach (var parameter in Of(c.ComponentUId))
                c.Change(parameter);
        });
        RegisterHandler<ForgetAllParameters>(_ =>
        {
            _byComponent.Clear();
            _parameters.Clear();
        });
        RegisterAskHandler<GetParameters, ImmutableArray<Parameter>>(q => Of(q.ComponentUId));
        RegisterAskHandler<GetParameter, Option<Parameter>>(q =>
            _parameters.TryGetValue(q.ParameterUId, out var parameter) ? parameter : Prelude.None);
    }

    private void Handle(PutParameters c)
    {
        foreach (var old in Of(c.ComponentUId))
            _parameters.Remove(old.UniqueId);
        _byComponent[c.ComponentUId] = c.Parameters;
        foreach (var parameter in c.Parameters)
            _parameters[parameter.UniqueId] = parameter;
    }

    private ImmutableArray<Parameter> Of(Guid componentUId) =>
        _byComponent.TryGetValue(componentUId, out var parameters) ? parameters : ImmutableArray<Parameter>.Empty;
}
