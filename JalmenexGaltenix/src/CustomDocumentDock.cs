/*
 * The dock of the editor tabs (documents) and the agent the application jobs ask about them. The
 * tabs are the plug-ins' TabDocuments, opened through the plug-ins' document factories: each shows
 * one project component and remembers the URN of the factory that made it. As an agent it answers
 * GetAllUnsavedTabs with the tabs holding changes, opens or brings forward a component's tab
 * (ActivateOrOpenTab), saves tabs (SaveTabs), and closes one tab (CloseDocument) or all of them
 * (CloseAllDocuments). Messages are taken one at a time; the dock itself changes on the UI thread.
 */
using AgentModel;
using AgentModel.Contract;
using Application.Messages;
using Application.Messages.DocumentDock;
using Avalonia.Controls.Templates;
using Avalonia.Threading;
using Dock.Model.Avalonia.Controls;
using Dock.Model.Core;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using Ninject;
using UniformResourceName;

namespace JalmenexGaltenix.Infrastructure;

public sealed class CustomDocumentDock : DocumentDock, IReplyAgent
{
    private readonly IReplyAgent _self;
    private readonly IAgent<LogMessage> _logger;
    private readonly IKernel _kernel;

    public CustomDocumentDock(IAgent<Exception> errorHandler, IAgent<LogMessage> logger, IKernel kernel)
    {
        _logger = logger;
        _kernel = kernel;
        Id = "Documents";
        Title = "Documents";
        CanCreateDocument = false;

        _self = Agent.Start(Agent.NameFromType(this), Handle, HandleAsk, errorHandler.Send);
    }

    public string Name => _self.Name;

    public Task Send(object message) => _self.Send(message);

    public Task<TResult> Ask<TResult>(object message) => _self.Ask<TResult>(message);

    public StopWaiting Stop() => _self.Stop();

    private Task Handle(object message) => message switch
    {
        ActivateOrOpenTab c => ActivateOrOpen(c),
        SaveTabs c => Save(c),
        CloseDocument c => Ui(() =>
        {
            // A document is named by its id or by the id of its component.
            if (VisibleDockables?.FirstOrDefault(document => document.Id == c.DocumentId
                    || (document as TabDocument)?.ComponentUId.ToString() == c.DocumentId) is { } document && (c.ForceClose || !document.IsModified))
                Remove(document);
        }),
        CloseAllDocuments => Ui(() =>
        {
            foreach (var document in VisibleDockables?.ToArray() ?? [])
                Remove(document);
        }),
        _ => throw new UnhandledMessageException($"{Name} has no handler for {message.GetType().FullName}.", message)
    };

    private async Task<object> HandleAsk(object message) => message switch
    {
        GetAllUnsavedTabs => await Dispatcher.UIThread.InvokeAsync(() =>
            Tabs().Where(tab => tab.IsModified)
                .Select(tab => new TabData(tab.ComponentUId, tab.DocumentUrn, tab.Title ?? string.Empty))
                .ToFList()),
        _ => throw new UnhandledMessageException($"{Name} cannot answer {message.GetType().FullName}.", message)
    };

    /// <summary>
    /// Brings the component's tab forward, or makes it with the document factory of the URN and
    /// adds it; OnFailure when no plug-in has a factory of that URN or the factory fails.
    /// </summary>
    private async Task ActivateOrOpen(ActivateOrOpenTab c)
    {
        var opened = await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            if (Tabs().FirstOrDefault(tab => tab.ComponentUId == c.ProjectComponentUId) is not { } tab)
            {
                if (DocumentFactories().FirstOrDefault(factory => factory.DocumentUrn == c.DocumentUrn) is not { } factory)
                {
                    await _logger.Send(new LogMessage("No plug-in opens documents of {0}.", c.DocumentUrn));
                    return false;
                }

                tab = await factory.CreateDocument(c.ProjectComponentUId);
                tab.ComponentUId = c.ProjectComponentUId;
                tab.DocumentUrn = c.DocumentUrn;
                if (string.IsNullOrEmpty(tab.Id))
                    tab.Id = c.ProjectComponentUId.ToString();
                if (tab.Content is null && ViewLocators().FirstOrDefault(locator => locator.Match(tab)) is { } viewLocator)
                    tab.Content = new Func<IServiceProvider, object>(_ => viewLocator.Build(tab)!);

                if (Factory is { } dockFactory)
                    dockFactory.AddDockable(this, tab);
                else
                    VisibleDockables!.Add(tab);
            }

            if (Factory is { } activeFactory)
            {
                activeFactory.SetActiveDockable(tab);
                activeFactory.SetFocusedDockable(this, tab);
            }
            else
                ActiveDockable = tab;

            return true;
        });

        await (opened ? c.OnSuccess(Unit.Default) : c.OnFailure());
    }

    private async Task Save(SaveTabs c)
    {
        foreach (var data in c.Tabs)
        {
            var tab = await Dispatcher.UIThread.InvokeAsync(() => Tabs().FirstOrDefault(tab => tab.ComponentUId == data.UniqueId));
            if (tab is not null)
                await Dispatcher.UIThread.InvokeAsync(tab.Save);
        }

        await c.OnSaved();
    }

    private void Remove(IDockable document)
    {
        if (Factory is { } factory)
            factory.RemoveDockable(document, false);
        else
            VisibleDockables?.Remove(document);
    }

    private IEnumerable<TabDocument> Tabs() => VisibleDockables?.OfType<TabDocument>() ?? [];

    private IEnumerable<IDocumentFactoryV2> DocumentFactories() =>
        _kernel.GetAll<PluginCompositionRoot>().SelectMany(plugin => plugin.GetDocumentFactoryV2())
            .Concat(_kernel.GetAll<ExtensionPluginCompositionRoot>().SelectMany(extension => extension.GetDocumentFactory()));

    private IEnumerable<IDataTemplate> ViewLocators() =>
        _kernel.GetAll<PluginCompositionRoot>().Select(plugin => plugin.ViewLocator)
            .Concat(_kernel.GetAll<ExtensionPluginCompositionRoot>().Select(extension => extension.ViewLocator));

    private static Task Ui(Action action) => Dispatcher.UIThread.InvokeAsync(action).GetTask();

    /// <summary>
    /// Saves the given tabs (each tab's own Save), then runs OnSaved.
    /// </summary>
    public sealed record SaveTabs(FList<TabData> Tabs, Func<Task> OnSaved);
}
