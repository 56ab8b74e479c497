/*
 * A plug-in's view locator: maps the full type name of a presenter to the full type name of its
 * view through the function the plug-in gives (null: not a presenter of this plug-in), finds the
 * view type in the presenter's assembly or else in any loaded assembly, and remembers the answer
 * per presenter type. Build makes a new view each time.
 */
using System.Collections.Concurrent;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace EditorModule.MessageSystem;

public sealed class CachedViewLocator(Func<string, string?> viewTypeName) : IDataTemplate
{
    private readonly ConcurrentDictionary<Type, Type?> _viewTypes = new();

    public Control? Build(object? param) =>
        param is not null && FindViewType(param.GetType()) is { } viewType
            ? (Control?)Activator.CreateInstance(viewType)
            : null;

    public bool Match(object? data) => data is not null && FindViewType(data.GetType()) is not null;

    private Type? FindViewType(Type presenterType) =>
        _viewTypes.GetOrAdd(presenterType, type =>
            type.FullName is { } presenterName && viewTypeName(presenterName) is { } viewName
                ? new[] { type.Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies())
                    .Select(assembly => assembly.GetType(viewName))
                    .FirstOrDefault(viewType => viewType is not null && typeof(Control).IsAssignableFrom(viewType))
                : null);
}
