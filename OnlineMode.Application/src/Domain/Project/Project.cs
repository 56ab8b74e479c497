/*
 * Keeps a project's debuggable programs, function blocks and functions as an aggregate whose state
 * changes only through handlers registered by its constructors. Each entry is a value object tied
 * to a DebuggableComponent and compared by its attributes. The handlers reassign the three private
 * lists instead of editing entries: a changed entry is rebuilt through a With method, then the old
 * value is removed and the new one added at the front. State can be restored from a
 * ProjectSnapshot and captured again with CreateSnapshot.
 */
using AgentModel;
using FunctionalProgramming;
using OnlineMode.Application.Domain.Project.Commands;
using UniformResourceName;
using static FunctionalProgramming.Prelude;

namespace OnlineMode.Application.Domain.Project;

/// <summary>
/// Owner identity shared by programs, functions and blocks; two instances are equal only when both
/// the component id and the plugin URN match.
/// </summary>
internal sealed class DebuggableComponent : ValueObject<DebuggableComponent>
{
    public DebuggableComponent(Guid componentUId, Urn pluginUrn)
    {
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
    }

    public Guid ComponentUId { get; }

    public Urn PluginUrn { get; }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return ComponentUId;
        yield return PluginUrn;
    }
}

/// <summary>
/// A function has no instance name; equality depends only on its component and file path.
/// </summary>
internal class Function : ValueObject<Function>
{
    public Function(string filePath, DebuggableComponent component)
    {
        Component = component;
        FilePath = filePath;
    }

    public string FilePath { get; }

    public DebuggableComponent Component { get; }

    /// <summary>
    /// Builds a new Function with the same component and leaves this one unchanged, so the handlers
    /// can swap entries by value.
    /// </summary>
    public Function WithFilePath(string newFilePath) => new(newFilePath, Component);

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Component;
        yield return FilePath;
    }
}

internal class FunctionBlock : ValueObject<FunctionBlock>
{
    public FunctionBlock(string filePath, DebuggableComponent component)
    {
        FilePath = filePath;
        Component = component;
    }

    public string FilePath { get; }

    public DebuggableComponent Component { get; }

    public FunctionBlock WithFilePath(string newFilePath) => new(newFilePath, Component);

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Component;
        yield return FilePath;
    }
}

/// <summary>
/// A program also has an instance name that takes part in equality, so a renamed program is a
/// different value.
/// </summary>
internal class Program : ValueObject<Program>
{
    public Program(string filePath, string instanceName, DebuggableComponent component)
    {
        Component = component;
        FilePath = filePath;
        InstanceName = instanceName;
    }

    public string FilePath { get; }

    public string InstanceName { get; }

    public DebuggableComponent Component { get; }

    public Program WithFilePath(string newFilePath) => new(newFilePath, InstanceName, Component);

    public Program WithInstanceName(string newInstanceName) => new(FilePath, newInstanceName, Component);

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Component;
        yield return FilePath;
        yield return InstanceName;
    }
}

/// <summary>
/// Aggregate root holding the three component lists; the lookups by component id in the handlers
/// treat each id as naming at most one entry.
/// </summary>
public class Project : AggregateRoot<Guid>
{
    /// <summary>
    /// The handlers only ever reassign these fields, and since new or changed entries go to the
    /// front, the most recently touched entry comes first.
    /// </summary>
    private FList<Program> _programs;

    private FList<FunctionBlock> _functionBlocks;

    private FList<Function> _functions;

    /// <summary>
    /// Both constructors call RegisterCommands, so the same handlers are in place whether the
    /// project starts empty or is restored from a snapshot.
    /// </summary>
    internal Project(Guid uniqueId)
    {
        UniqueId = uniqueId;
        _programs = FList.Empty;
        _functionBlocks = FList.Empty;
        _functions = FList.Empty;
        RegisterCommands();
    }

    internal Project(ProjectSnapshot snapshot)
    {
        UniqueId = snapshot.UniqueId;
        _programs = snapshot.Programs;
        _functionBlocks = snapshot.FunctionBlocks;
        _functions = snapshot.Functions;
        RegisterCommands();
    }

    public override Guid UniqueId { get; }

    /// <summary>
    /// Captures the id and the current three lists in the same order the snapshot constructor reads
    /// them back.
    /// </summary>
    internal ProjectSnapshot CreateSnapshot() => new(UniqueId, _programs, _functionBlocks, _functions);

    private void RegisterCommands()
    {
        RegisterHandler<AddProgram>(Handle);
        RegisterHandler<AddFunction>(Handle);
        RegisterHandler<AddFunctionBlock>(Handle);
        RegisterHandler<RemoveComponent>(Handle);
        RegisterHandler<ChangeComponentFilePaths>(Handle);
        RegisterHandler<ChangeComponentInstanceName>(Handle);
    }

    private void Handle(AddProgram c) { _programs = _programs.AddFirst(c.Program); }

    private void Handle(AddFunction c) { _functions = _functions.AddFirst(c.Function); }

    private void Handle(AddFunctionBlock c) { _functionBlocks = _functionBlocks.AddFirst(c.FunctionBlock); }

    /// <summary>
    /// Searches programs first, then functions, then function blocks, and removes only the first
    /// match in the first kind that has one. For example, if a program and a function share an id,
    /// only the program goes. An unknown id changes nothing.
    /// </summary>
    private void Handle(RemoveComponent c)
    {
        _programs.FirstOrDefault(program => program.Component.ComponentUId == c.ComponentUId)
            .AsOption()
            .Tap(program => { _programs = _programs.Remove(program); })
            .IfNone(() =>
            {
                _functions.FirstOrDefault(function => function.Component.ComponentUId == c.ComponentUId)
                    .AsOption()
                    .Tap(function => { _functions = _functions.Remove(function); })
                    .IfNone(() =>
                    {
                        _functionBlocks.FirstOrDefault(functionBlock =>
                                functionBlock.Component.ComponentUId == c.ComponentUId)
                            .AsOption()
                            .Tap(functionBlock => { _functionBlocks = _functionBlocks.Remove(functionBlock); });
                    });
            });
    }

    /// <summary>
    /// Uses the same search order as removal. The matched entry is removed and a copy with the new
    /// path is added at the front. Single() throws unless FilePaths holds exactly one path, but it
    /// is evaluated only after a match, so an unknown id never reads the list.
    /// </summary>
    private void Handle(ChangeComponentFilePaths c)
    {
        _programs.FirstOrDefault(program => program.Component.ComponentUId == c.ComponentUId)
            .AsOption()
            .Tap(program =>
            {
                // Some only wraps the new value so that Tap can be chained; once a program has
                // matched, the replacement always runs.
                Some(program.WithFilePath(c.FilePaths.Single()))
                    .Tap(programWithNewFilePath =>
                    {
                        _programs = _programs.Remove(program).AddFirst(programWithNewFilePath);
                    });
            })
            .IfNone(() =>
            {
                _functions.FirstOrDefault(function => function.Component.ComponentUId == c.ComponentUId)
                    .AsOption()
                    .Tap(function =>
                    {
                        Some(function.WithFilePath(c.FilePaths.Single()))
                            .Tap(functionWithNewFilePath =>
                            {
                                _functions = _functions.Remove(function).AddFirst(functionWithNewFilePath);
                            });
                    })
                    .IfNone(() =>
                    {
                        _functionBlocks.FirstOrDefault(functionBlock =>
                                functionBlock.Component.ComponentUId == c.ComponentUId)
                            .AsOption()
                            .Tap(functionBlock =>
                            {
                                Some(functionBlock.WithFilePath(c.FilePaths.Single()))
                                    .Tap(functionBlockWithNewFilePath =>
                                    {
                                        _functionBlocks = _functionBlocks.Remove(functionBlock)
                                            .AddFirst(functionBlockWithNewFilePath);
                                    });
                            });
                    });
            });
    }

    /// <summary>
    /// Only programs have an instance name, so only the programs list is searched; an id that
    /// belongs to a function, to a block or to nothing is ignored.
    /// </summary>
    private void Handle(ChangeComponentInstanceName c)
    {
        _programs.FirstOrDefault(program => program.Component.ComponentUId == c.ComponentUId)
            .AsOption()
            .Tap(program =>
            {
                Some(program.WithInstanceName(c.NewInstanceName))
                    .Tap(programWithNewInstanceName =>
                    {
                        _programs = _programs.Remove(program).AddFirst(programWithNewInstanceName);
                    });
            });
    }
}
