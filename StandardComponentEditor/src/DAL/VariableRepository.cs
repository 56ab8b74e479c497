/*
 * Holds the variables of the loaded components in the order they were added, and for each
 * component the list last saved (or loaded), which RestoreSavedVariables brings back.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using StandardComponentEditor.Application;
using StandardComponentEditor.Application.Domain.Variable;

namespace StandardComponentEditor.DAL;

internal sealed class VariableRepository : BaseReplyAgent
{
    private readonly Dictionary<Guid, ImmutableArray<Variable>> _variables = new();
    private readonly Dictionary<Guid, ImmutableArray<Variable>> _saved = new();

    public VariableRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        RegisterHandler<PutVariables>(c => _variables[c.ComponentUId] = _saved[c.ComponentUId] = c.Variables);
        RegisterHandler<PutVariable>(c => _variables[c.Variable.ComponentUId] = Of(c.Variable.ComponentUId).Add(c.Variable));
        RegisterHandler<DeleteVariable>(c =>
            _variables[c.ComponentUId] = Of(c.ComponentUId).RemoveAll(variable => variable.UniqueId == c.VariableUId));
        RegisterHandler<MarkVariablesSaved>(c => _saved[c.ComponentUId] = Of(c.ComponentUId));
        RegisterHandler<RestoreSavedVariables>(c =>
            _variables[c.ComponentUId] = _saved.GetValueOrDefault(c.ComponentUId, ImmutableArray<Variable>.Empty));
        RegisterHandler<ForgetAllVariables>(_ =>
        {
            _variables.Clear();
            _saved.Clear();
        });
        RegisterAskHandler<GetVariables, ImmutableArray<Variable>>(q => Of(q.ComponentUId));
    }

    private ImmutableArray<Variable> Of(Guid componentUId) =>
        _variables.GetValueOrDefault(componentUId, ImmutableArray<Variable>.Empty);
}
