/*
 * The Properties tool: a caption and name/value rows of the item the user picked. Show replaces
 * them, Clear empties them (both may be called from any thread).
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

public sealed partial class PropertiesPresenter : ObservableObject
{
    [ObservableProperty]
    private string _caption = string.Empty;

    public ObservableCollection<PropertyRow> Rows { get; } = [];

    public void Show(string caption, IEnumerable<PropertyRow> rows)
    {
        var items = rows.ToList();
        Dispatcher.UIThread.Post(() =>
        {
            Caption = caption;
            Rows.Clear();
            foreach (var row in items)
                Rows.Add(row);
        });
    }

    public void Clear() => Show(string.Empty, []);

    public sealed record PropertyRow(string Name, string Value);
}
