/*
 * Editing the variables of a component. Adding checks the name (an IEC identifier not yet used by
 * the component, compared without case) and the type (an elementary IEC type) and answers the
 * problem, null when the variable was added; adding and removing raise VariableChanged, whose
 * handler has the component's editor show the new list (ShowVariableNames). The names also feed
 * the completion of the editor's channel fields.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using StandardComponentEditor.Application.Domain;
using StandardComponentEditor.Application.Domain.Variable;

namespace StandardComponentEditor.Application;

public interface IAddNewVariableService
{
    Task<string?> Handle(AddNewVariable c);
}

public interface IRemoveVariableService
{
    Task Handle(RemoveVariable c);
}

public interface IShowVariableNamesService
{
    Task Handle(ShowVariableNames c);
}

internal sealed class AddNewVariableService : IAddNewVariableService
{
    private readonly IReplyAgent _variables;
    private readonly DomainEventHandler _variableChanged;

    public AddNewVariableService([InjectAgent(InjectingAgentType.Repository)] IReplyAgent variables,
        IDomainHandlers domainHandlers, IDomainEventHandler<VariableChanged> variableChangedHandler)
    {
        _variables = variables;
        _variableChanged = domainHandlers.RegisterHandler(variableChangedHandler);
    }

    public async Task<string?> Handle(AddNewVariable c)
    {
        var name = c.Name.Trim();
        if (!IecTypes.IsIdentifier(name))
            return $"\"{name}\" is not a valid variable name.";
        if (!IecTypes.IsVariableType(c.TypeName))
            return $"\"{c.TypeName}\" is not a variable type.";
        var variables = await _variables.Ask<ImmutableArray<Variable>>(new GetVariables(c.ComponentUId));
        if (variables.Any(variable => string.Equals(variable.Name, name, StringComparison.OrdinalIgnoreCase)))
            return $"The component already has a variable {name}.";

        await _variables.Send(new PutVariable(new Variable(c.ComponentUId, name, c.TypeName.ToUpperInvariant())));
        await _variableChanged.Send(new VariableChanged(c.ComponentUId));
        return null;
    }
}

internal sealed class RemoveVariableService : IRemoveVariableService
{
    private readonly IAgent _variables;
    private readonly DomainEventHandler _variableChanged;

    public RemoveVariableService([InjectAgent(InjectingAgentType.Repository)] IAgent variables,
        IDomainHandlers domainHandlers, IDomainEventHandler<VariableChanged> variableChangedHandler)
    {
        _variables = variables;
        _variableChanged = domainHandlers.RegisterHandler(variableChangedHandler);
    }

    public async Task Handle(RemoveVariable c)
    {
        await _variables.Send(new DeleteVariable(c.ComponentUId, c.VariableUId));
        await _variableChanged.Send(new VariableChanged(c.ComponentUId));
    }
}

internal sealed class ShowVariableNamesService(
    IShowParametersInEditorService editors,
    [InjectAgent(InjectingAgentType.Repository)] IReplyAgent variables) : IShowVariableNamesService
{
    public async Task Handle(ShowVariableNames c)
    {
        if (editors.EditorOf(c.ComponentUId) is { } editor)
            await editor.ShowVariables(await variables.Ask<ImmutableArray<Variable>>(new GetVariables(c.ComponentUId)));
    }
}
