/*
 * D3 through the standard component editor plug-in's root as the program builds it
 * (StandardComponentEditor.CompositionRoot with the host's agents, an editor event handler that
 * records and a bus that answers ProjectTree's tree query with one component: a Modbus slave device
 * of the demo target, whose package sits in <test folder>/Targets). The job: the tab opens with the
 * target component's parameters, its values and variables are edited, saved to the component's
 * file and built, and after a reset the tab is filled from the file. Then the rules: the checks of
 * values and default values, of variable declarations, a build that finds a problem, the rollback
 * to the saved state, and a component the project does not have. C3 in the tab's view: typing in a
 * channel field (001's CompletionBox) shows the completions that match the word typed.
 */
using System.Collections.Concurrent;
using AgentModel.Contract;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using Avalonia.Themes.Fluent;
using Avalonia.VisualTree;
using EditorModule.MessageSystem;
using Galtenix.Themes.Controls.CompletionBox;
using MessageBus;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using StandardComponentEditor.Infrastructure.Adapters;
using StandardComponentEditor.Infrastructure.Details.Views;
using EditorCommands = EditorModule.Messages.Commands;
using EditorEvents = EditorModule.Messages.Events;
using PluginRoot = StandardComponentEditor.CompositionRoot;

namespace Galtenix.Tests.Plugins;

/// <summary>
/// Each test runs on the headless UI thread through Run, which builds a new plug-in root with a
/// recorder for errors, an editor event handler that queues events, and Bus; Open then asks the
/// root for the one component's tab and waits until its two parameters are loaded. Type and
/// TryAddVariable change a field as the user would and read back the validation message, using the
/// Pending marker to tell when the asynchronous check has answered. xUnit makes a new instance for
/// each test, so the temporary folder, component id and recorders belong to one test. Dispose
/// deletes the folder and checks that the root reported exactly the number of errors the test
/// expected.
/// </summary>
public sealed class StandardComponentEditorTests : IDisposable
{
    /// <summary>
    /// Set before a change, so that any other value, null included, shows the check has run.
    /// </summary>
    private const string Pending = "(pending)";
    /// <summary>
    /// The project file sits in this folder, and saved components land under its StandardComponents
    /// subfolder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("galtenix-components-").FullName;
    private readonly Guid _component = Guid.NewGuid();
    private readonly Headless.Recorder<Exception> _errors = new();
    private readonly ConcurrentQueue<EditorModule.MessageSystem.Event> _events = new();
    private readonly Bus _bus;
    private PluginRoot _root = null!;
    /// <summary>
    /// The number of errors the root may report in this test; it stays zero unless a test sets it.
    /// </summary>
    private int _expectedErrors;

    /// <summary>
    /// The tree has a single node, so any other component id is one the project lacks.
    /// </summary>
    public StandardComponentEditorTests() =>
        _bus = new Bus(Path.Combine(_folder, "Demo.galtenix"), new ProjectTreeNode { UniqueId = _component, Name = "Slave1", Kind = "Device", TargetComponentId = "modbusslave" });

    [Fact]
    public Task Tab_IsEdited_SavedAndBuilt_AndFilledFromItsFileAfterAReset() => Run(async () =>
    {
        var tab = await Open();
        // Parameter 0 is the address with the range 1 … 247; parameter 1 is the channel that takes
        // a variable name.
        Assert.Equal(("Slave1", "Address", "1 … 247"), (tab.Title, tab.Editor.Parameters[0].Name, tab.Editor.Parameters[0].Bounds));

        // A null message means the value was accepted.
        Assert.Null(await Type(tab.Editor.Parameters[0], "5"));
        await AddVariable(tab, "rxCount", "INT");
        Assert.Null(await Type(tab.Editor.Parameters[1], "rxCount"));
        Assert.True(tab.IsModified);
        await tab.Save();

        Assert.False(tab.IsModified);
        // The component is saved as JSON named by its id, and the channel's variable name appears
        // in it.
        Assert.Contains("\"rxCount\"", File.ReadAllText(Path.Combine(_folder, "StandardComponents", _component + ".json")));
        Assert.Equal(_component, Assert.IsType<EditorEvents.ComponentErrorFixedEvent>(_events.Last()).ComponentUId);
        // The reset goes through the root's single consumer, so the reopened tab has to be filled
        // from the file.
        await _root.GetMessageConsumersV2().Single().Handle(new EditorCommands.ResetCommand());
        var reopened = await Open();
        Assert.Equal(("5", "rxCount"), (reopened.Editor.Parameters[0].Value, reopened.Editor.Parameters[1].Value));
        Assert.Equal("rxCount", Assert.Single(reopened.Editor.Variables).Name);
        // Each Open sent one tree query, so the second tab asked again instead of reusing the
        // first answer.
        Assert.Equal(2, _bus.Queries);
    });

    [Fact]
    public Task C3_ChannelField_ShowsTheMatchingVariablesWhileTyping() => Run(async () =>
    {
        var tab = await Open();
        await AddVariable(tab, "rxCount", "INT");
        await AddVariable(tab, "speed", "INT");
        // Without the theme the view's controls would have no templates, and the CompletionBox's
        // inner TextBox and Popup would not exist.
        var window = new Window { Styles = { new FluentTheme() }, Content = new EditorView { DataContext = tab } };
        window.Show();
        var field = window.GetVisualDescendants().OfType<CompletionBox>().Single(box => box.DataContext == tab.Editor.Parameters[1]);
        field.GetVisualDescendants().OfType<TextBox>().Single().Focus();

        // "r" matches rxCount but not speed, so only one completion is listed.
        window.KeyTextInput("r");

        var popup = field.GetVisualDescendants().OfType<Popup>().Single();
        await Headless.Until(() => popup.IsOpen, () => "the completions shown");
        Assert.Equal(["rxCount"], popup.GetLogicalDescendants().OfType<ListBox>().Single().Items.Cast<CompletionItemData>().Select(item => item.Name));
        window.Close();
    });

    [Fact]
    public Task Values_AreCheckedForTheirType_AndBounds_AndOnlyChannelsTakeVariableNames() => Run(async () =>
    {
        var tab = await Open();
        var (address, register) = (tab.Editor.Parameters[0], tab.Editor.Parameters[1]);

        Assert.Equal("\"speed\" is not a USINT value.", await Type(address, "speed"));
        Assert.Equal("The value is less than the minimum 1.", await Type(address, "0"));
        Assert.Equal("The value is greater than the maximum 247.", await Type(address, "248"));
        // The channel accepts a dotted name even though no such variable was added to the tab.
        Assert.Null(await Type(register, "Program1.speed"));
        Assert.Equal("\"1x\" is neither a INT value nor a variable name.", await Type(register, "1x"));
        // The default value has its own error property, so the Pending marker is set on it by
        // hand.
        address.DefaultValueError = Pending;
        address.DefaultValue = "248";
        await Headless.Until(() => address.DefaultValueError != Pending, () => "the default value's check");
        Assert.Equal("The value is greater than the maximum 247.", address.DefaultValueError);
    });

    [Fact]
    public Task Variables_AreRefusedForABadNameOrType_OrATakenName_AndRemoved() => Run(async () =>
    {
        var tab = await Open();
        await AddVariable(tab, "rxCount", "UDINT");

        Assert.Equal("\"1bad\" is not a valid variable name.", await TryAddVariable(tab, "1bad", "INT"));
        Assert.Equal("\"TEXT\" is not a variable type.", await TryAddVariable(tab, "other", "TEXT"));
        // The duplicate check ignores case, so RXCOUNT collides with rxCount.
        Assert.Equal("The component already has a variable RXCOUNT.", await TryAddVariable(tab, "RXCOUNT", "INT"));
        await tab.Editor.Variables[0].RemoveCommand.ExecuteAsync(null);
        await Headless.Until(() => tab.Editor.Variables.Count == 0, () => "the removal");
    });

    [Fact]
    public Task Build_ReportsAnInvalidValue_AndRollbackReturnsToTheSavedState() => Run(async () =>
    {
        var tab = await Open();
        // 5 is saved, then 300 breaks the 247 maximum without being saved.
        await Type(tab.Editor.Parameters[0], "5");
        await tab.Save();
        await Type(tab.Editor.Parameters[0], "300");

        // The build finds the invalid value, emits ComponentErrorDetectedEvent and reports one
        // problem in the status.
        await tab.Editor.BuildCommand.ExecuteAsync(null);
        Assert.IsType<EditorEvents.ComponentErrorDetectedEvent>(_events.Last());
        Assert.StartsWith("Slave1: 1 problem(s).", tab.Editor.Status);
        await tab.Editor.RollbackCommand.ExecuteAsync(null);
        // Rollback restores the saved 5, clears the error and the modified flag.
        Assert.Equal(("5", null, false), (tab.Editor.Parameters[0].Value, tab.Editor.Parameters[0].ValueError, tab.IsModified));
    });

    [Fact]
    public Task Tab_OfAComponentTheProjectLacks_ShowsWhy() => Run(async () =>
    {
        // A new Guid is not in the tree, so the tab reports that the project lacks it.
        var tab = (EditorPresenter)await _root.CreateDocument(Guid.NewGuid());

        await Headless.Until(() => tab.Editor.Status.StartsWith("The open project has no component"), () => tab.Editor.Status);
        // This case makes the root report one error, so Dispose must expect one.
        _expectedErrors = 1;
    });

    private Task Run(Func<Task> body) => Headless.Run(async () =>
    {
        // The root is built inside the UI thread's body, so it and its tabs belong to the
        // dispatcher.
        _root = new PluginRoot(_errors, new Headless.Recorder<LogMessage>(), new EventHandler(_events), _bus, null);
        await body();
    });

    private async Task<EditorPresenter> Open()
    {
        var tab = (EditorPresenter)await _root.CreateDocument(_component);
        // Status doubles as the timeout message, so a failed load shows why.
        await Headless.Until(() => tab.Editor.Parameters.Count == 2, () => tab.Editor.Status);
        return tab;
    }

    /// <summary>Types the value as the user does; the validation message it gets.</summary>
    private static async Task<string?> Type(ParameterItem item, string value)
    {
        item.ValueError = Pending;
        item.Value = value;
        await Headless.Until(() => item.ValueError != Pending, () => "the check of " + value);
        return item.ValueError;
    }

    private static async Task<string?> TryAddVariable(EditorPresenter tab, string name, string type)
    {
        (tab.Editor.NewVariableName, tab.Editor.NewVariableType) = (name, type);
        await tab.Editor.AddVariableCommand.ExecuteAsync(null);
        return tab.Editor.NewVariableError;
    }

    private static async Task AddVariable(EditorPresenter tab, string name, string type)
    {
        // The count is taken before adding, so the wait is for exactly one new row.
        var count = tab.Editor.Variables.Count;
        Assert.Null(await TryAddVariable(tab, name, type));
        await Headless.Until(() => tab.Editor.Variables.Count == count + 1, () => "the variable " + name);
    }

    public void Dispose()
    {
        // The folder is deleted before the error check, so a failing check does not leave it
        // behind.
        Directory.Delete(_folder, true);
        Assert.Equal(_expectedErrors, _errors.Items.Count);
    }

    /// <summary>ProjectTree's side of the bus: the open project of the demo target with one component.</summary>
    private sealed class Bus(string projectFile, ProjectTreeNode node) : IMessageBus
    {
        /// <summary>
        /// Counted with Interlocked because tree queries may be sent from threads other than the
        /// test's.
        /// </summary>
        public int Queries;

        public Task Send(Message message)
        {
            // Any message other than the tree query fails the test.
            var query = Assert.IsType<LoadProjectTreeQuery>(message);
            Interlocked.Increment(ref Queries);
            // The answer goes back through the query's own result channel, with the target id DEMO
            // and the single node.
            return query.Header.ResultChannel.Send(new ProjectTreeResponse { ProjectFileName = projectFile, TargetUId = "DEMO", Nodes = [node] });
        }
    }

    private sealed class EventHandler(ConcurrentQueue<EditorModule.MessageSystem.Event> events) : IEventHandler
    {
        public Task Handle(EditorModule.MessageSystem.Event @event) { events.Enqueue(@event); return Task.CompletedTask; }
    }
}
