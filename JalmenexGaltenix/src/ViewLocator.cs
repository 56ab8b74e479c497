/*
 * Finds the view of a shell presenter: for a type named XPresenter it builds the control type
 * named XView (JalmenexGaltenix.Views.XView, else a control of that name anywhere in the
 * presenter's assembly), with the presenter as its DataContext.
 */
using System.Collections.Concurrent;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace JalmenexGaltenix.Infrastructure;

public sealed class ViewLocator : IDataTemplate
{
    private static readonly ConcurrentDictionary<Type, Type?> ViewTypes = new();

    public static Control? BuildView(object presenter) =>
        ViewTypeOf(presenter.GetType()) is { } viewType && Activator.CreateInstance(viewType) is Control view
            ? WithContext(view, presenter)
            : null;

    public Control? Build(object? param) => param is null ? null : BuildView(param);

    public bool Match(object? data) => data is not null && ViewTypeOf(data.GetType()) is not null;

    private static Control WithContext(Control view, object presenter)
    {
        view.DataContext = presenter;
        return view;
    }

    private static Type? ViewTypeOf(Type presenterType) =>
        ViewTypes.GetOrAdd(presenterType, type =>
        {
            if (!type.Name.EndsWith("Presenter", StringComparison.Ordinal))
                return null;

            var viewName = type.Name[..^"Presenter".Length] + "View";
            return type.Assembly.GetType($"JalmenexGaltenix.Views.{viewName}")
                   ?? type.Assembly.GetTypes().FirstOrDefault(candidate =>
                       candidate.Name == viewName && typeof(Control).IsAssignableFrom(candidate) && candidate.GetConstructor(Type.EmptyTypes) is not null);
        });
}
