/*
 * The life of a component in the plug-in. A component opened for the first time gets its
 * parameters from the target component's channels (their default values, empty values) and no
 * variables (AddNewComponent), or, when its file exists, the values and variables kept there
 * (InitializeComponentFromFile; channels the file lacks start empty). Save writes the component's
 * file and makes the written state the one a rollback returns to. Build checks every parameter and
 * variable, tells the IDE whether the component has errors (the project tree marks it) and answers
 * the problems found. Reset forgets every component (the IDE drops the project).
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using LanguageServerGateway.Contract;
using Ninject;
using StandardComponentEditor.Application.Domain;
using StandardComponentEditor.Application.Domain.Component;
using StandardComponentEditor.Application.Domain.Parameter;
using StandardComponentEditor.Application.Domain.Variable;
using StandardComponentEditor.DAL;
using UniformResourceName;

namespace StandardComponentEditor.Application;

public interface IAddNewComponentService
{
    Task Handle(AddNewComponent c);
}

public interface IInitializeComponentFromFileService
{
    Task Handle(InitializeComponentFromFile c);
}

public interface ISaveParametersService
{
    Task Handle(SaveParameters c);
}

public interface IBuildComponentService
{
    Task<ImmutableArray<string>> Handle(BuildComponent c);
}

public interface IResetAllService
{
    Task Handle(ResetAll c);
}

internal sealed class AddNewComponentService(
    IRepositoryAgent<Component> components,
    IRepositoryAgent<Parameter> parameters,
    [InjectAgent(InjectingAgentType.Repository)] IAgent variables,
    TargetComponentReader targetReader) : IAddNewComponentService
{
    public async Task Handle(AddNewComponent c)
    {
        var info = c.Component;
        var definitions = await targetReader.Read(info.TargetUId, info.TargetComponentId);
        await parameters.Send(new PutParameters(info.UniqueId,
            [.. definitions.Select(definition => new Parameter(info.UniqueId, definition, string.Empty, definition.DefaultValue))]));
        await variables.Send(new PutVariables(info.UniqueId, []));
        await components.Send(new PutComponent(new Component(info.UniqueId, info.Name, info.TargetComponentId, info.TargetUId, info.FileName)));
    }
}

internal sealed class InitializeComponentFromFileService(
    IRepositoryAgent<Component> components,
    IRepositoryAgent<Parameter> parameters,
    [InjectAgent(InjectingAgentType.Repository)] IAgent variables,
    [InjectAgent(InjectingAgentType.Serialize)] IAgent serializer,
    TargetComponentReader targetReader) : IInitializeComponentFromFileService
{
    public async Task Handle(InitializeComponentFromFile c)
    {
        var info = c.Component;
        var read = new TaskCompletionSource<ComponentFile>(TaskCreationOptions.RunContinuationsAsynchronously);
        await serializer.Send(new ReadComponentFile(info.FileName,
            file => Task.FromResult(read.TrySetResult(file)),
            exception => Task.FromResult(read.TrySetException(exception))));
        var file = await read.Task;
        var definitions = await targetReader.Read(info.TargetUId, info.TargetComponentId);

        await parameters.Send(new PutParameters(info.UniqueId, [.. definitions.Select(definition =>
            file.Parameters.FirstOrDefault(entry => entry.ChannelId == definition.ChannelId) is { } entry
                ? new Parameter(info.UniqueId, definition, entry.Value, entry.DefaultValue)
                : new Parameter(info.UniqueId, definition, string.Empty, definition.DefaultValue))]));
        await variables.Send(new PutVariables(info.UniqueId,
            [.. file.Variables.Select(entry => new Variable(info.UniqueId, entry.Name, entry.TypeName))]));
        await components.Send(new PutComponent(new Component(info.UniqueId, info.Name, info.TargetComponentId, info.TargetUId, info.FileName)));
    }
}

internal sealed class SaveParametersService(
    IRepositoryAgent<Component> components,
    IRepositoryAgent<Parameter> parameters,
    [InjectAgent(InjectingAgentType.Repository)] IReplyAgent variables,
    [InjectAgent(InjectingAgentType.Serialize)] IAgent serializer) : ISaveParametersService
{
    public async Task Handle(SaveParameters c)
    {
        var component = (await components.Ask<Option<Component>>(new GetComponent(c.ComponentUId))).Unwrap();
        var componentParameters = await parameters.Ask<ImmutableArray<Parameter>>(new GetParameters(c.ComponentUId));
        var componentVariables = await variables.Ask<ImmutableArray<Variable>>(new GetVariables(c.ComponentUId));
        var content = new ComponentFile
        {
            ComponentUId = component.UniqueId,
            Name = component.Name,
            TargetComponentId = component.TargetComponentId,
            TargetUId = component.TargetUId,
            Parameters = [.. componentParameters.Select(p => new ComponentFile.ParameterEntry
            {
                ChannelId = p.Definition.ChannelId, Value = p.Value, DefaultValue = p.DefaultValue
            })],
            Variables = [.. componentVariables.Select(v => new ComponentFile.VariableEntry { Name = v.Name, TypeName = v.TypeName })]
        };

        var written = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        await serializer.Send(new WriteComponentFile(component.FileName, content,
            () => Task.FromResult(written.TrySetResult()),
            exception => Task.FromResult(written.TrySetException(exception))));
        await written.Task;

        await parameters.Send(new ChangeParameters(c.ComponentUId, p => p.MarkSaved()));
        await variables.Send(new MarkVariablesSaved(c.ComponentUId));
    }
}

internal sealed class BuildComponentService(
    IRepositoryAgent<Parameter> parameters,
    [InjectAgent(InjectingAgentType.Repository)] IReplyAgent variables,
    IValidateParameterService validator,
    IEventHandler eventHandler) : IBuildComponentService
{
    public async Task<ImmutableArray<string>> Handle(BuildComponent c)
    {
        var componentParameters = await parameters.Ask<ImmutableArray<Parameter>>(new GetParameters(c.ComponentUId));
        var componentVariables = await variables.Ask<ImmutableArray<Variable>>(new GetVariables(c.ComponentUId));
        ImmutableArray<string> problems =
        [
            .. componentParameters.SelectMany(p => new[]
                {
                    validator.ValidateValue(p, p.Value),
                    validator.ValidateDefaultValue(p, p.DefaultValue)
                }
                .OfType<string>().Select(problem => $"{p.Definition.DisplayName}: {problem}")),
            .. componentVariables
                .Where(v => !IecTypes.IsIdentifier(v.Name) || !IecTypes.IsVariableType(v.TypeName))
                .Select(v => $"{v.Name}: not a valid variable declaration ({v.TypeName})."),
            .. componentVariables
                .GroupBy(v => v.Name, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1)
                .Select(g => $"{g.Key}: declared {g.Count()} times.")
        ];

        var sender = Urn.FromNss(Constants.PluginName);
        await eventHandler.Handle(problems.IsEmpty
            ? new ComponentErrorFixedEvent { ComponentUId = c.ComponentUId, SenderPluginUrn = sender }
            : new ComponentErrorDetectedEvent { ComponentUId = c.ComponentUId, SenderPluginUrn = sender });
        return problems;
    }
}

internal sealed class ResetAllService(
    IRepositoryAgent<Component> components,
    IRepositoryAgent<Parameter> parameters,
    [InjectAgent(InjectingAgentType.Repository)] IAgent variables,
    IShowParametersInEditorService editors,
    [Optional] ILanguageServerGateway? languageServerGateway) : IResetAllService
{
    public async Task Handle(ResetAll c)
    {
        editors.ForgetEditors();
        await components.Send(new ForgetAllComponents());
        await parameters.Send(new ForgetAllParameters());
        await variables.Send(new ForgetAllVariables());
        languageServerGateway?.Reset();
    }
}
