/*
 * The Output tool: the program's log as text. Lines come in as WriteLine messages (from the
 * logger) and are appended on the UI thread in the order they were sent, those that came in
 * since the last update together; Clear empties the text. The oldest lines are dropped once the
 * text grows past a limit.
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
    private readonly List<string> _pending = [];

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

    private Task Handle(object message)
    {
        switch (message)
        {
            case WriteLine line:
                lock (_pending)
                {
                    _pending.Add(line.Text);
                    if (_pending.Count > 1)
                        return Task.CompletedTask;
                }

                Dispatcher.UIThread.Post(Append, DispatcherPriority.Background);
                return Task.CompletedTask;
            case Clear:
                lock (_pending)
                    _pending.Clear();
                return Dispatcher.UIThread.InvokeAsync(() => Text = string.Empty).GetTask();
            default:
                throw new UnhandledMessageException(Name, message);
        }
    }

    private void Append()
    {
        string lines;
        lock (_pending)
        {
            if (_pending.Count == 0)
                return;
            lines = string.Join(Environment.NewLine, _pending);
            _pending.Clear();
        }

        var text = Text.Length == 0 ? lines : Text + Environment.NewLine + lines;
        Text = text.Length > MaxLength ? text[^MaxLength..] : text;
    }

    public sealed record WriteLine(string Text);

    public sealed record Clear;
}
