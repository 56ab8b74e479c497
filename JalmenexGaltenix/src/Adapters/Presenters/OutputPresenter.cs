/*
 * The Output tool: the program's log as text. Lines come in as WriteLine messages (from the
 * logger) and are appended on the UI thread in the order they were sent; Clear empties the text.
 * The oldest lines are dropped once the text grows past a limit.
 */
using AgentModel;
using AgentModel.Contract;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

public sealed partial class OutputPresenter : ObservableObject, IAgent
{
    private const int MaxLength = 200_000;

    private readonly IAgent _self;

    [ObservableProperty]
    private string _text = string.Empty;

    public OutputPresenter()
    {
        _self = Agent.Start(Agent.NameFromType(this), Handle, exception =>
        {
            Console.Error.WriteLine(exception);
            return Task.CompletedTask;
        });
    }

    public string Name => _self.Name;

    public Task Send(object message) => _self.Send(message);

    public StopWaiting Stop() => _self.Stop();

    private Task Handle(object message) => message switch
    {
        WriteLine line => Dispatcher.UIThread.InvokeAsync(() => Append(line.Text)).GetTask(),
        Clear => Dispatcher.UIThread.InvokeAsync(() => Text = string.Empty).GetTask(),
        _ => throw new UnhandledMessageException(Name, message)
    };

    private void Append(string line)
    {
        var text = Text.Length == 0 ? line : Text + Environment.NewLine + line;
        Text = text.Length > MaxLength ? text[^MaxLength..] : text;
    }

    public sealed record WriteLine(string Text);

    public sealed record Clear;
}
