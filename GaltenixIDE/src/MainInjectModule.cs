/*
 * Ninject module whose Load method binds the program's message bus, presenters, dialogs, services,
 * orchestrator factories and named message endpoints, almost all as singletons. Many agent
 * bindings carry metadata keyed by the full names of two separate InjectAgent attribute types, and
 * the value stored under each key tells same-interface bindings apart. Several bindings are
 * factory methods that run on first resolution and read kernel services or ambient state at that
 * moment. Order matters at the end: UI assemblies are registered on the shared loader first, then
 * core services are loaded before both plugin folders.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Application;
using Application.Messages;
using Application.AddNewComponentSaga;
using Application.LinkProgramToTaskSaga;
using Application.RemoveBreakpointsSaga;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using Dock.Model.Core;
using PluginsBridge.Application.Messages;
using PluginsBridge.Infrastructure;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using MessageBus;
using MicroKernel;
using Ninject;
using Ninject.Modules;
using Avalonia.Controls.ApplicationLifetimes;
using Updates;
using JalmenexGaltenix.Infrastructure;
using DotnetApplicationSettings;
using JalmenexGaltenix.Infrastructure.Adapters;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;
using JalmenexGaltenix.Infrastructure.Adapters.Validators;
using JalmenexGaltenix.Infrastructure.Details;
using MatchType = MicroKernel.AssemblyLoader.MatchType;
using Path = System.IO.Path;

namespace CompositionRoot;

public class MainInjectModule: NinjectModule
{
    public override void Load()
    {
        // The two attribute types live in different namespaces, so their full names differ; a
        // binding tagged under only one key carries no value under the other.
        var injectAgentAttributeFullName = typeof(Application.InjectAgentAttribute).FullName;
        var injectAgentAttributeFullNameJalmenexGaltenix = typeof(JalmenexGaltenix.Infrastructure.InjectAgentAttribute).FullName;
        
        // One binding for two services means a request for IMessageBus and a request for
        // MessageBroker return the same instance.
        Bind<IMessageBus, MessageBroker>().To<MessageBroker>().InSingletonScope();
        
        Bind<IShowMessage>().To<ShowMessage>().InSingletonScope();

        // Each tuple pairs a match rule with a name fragment, so one Contains entry such as
        // "Controls" can cover assemblies from several vendors.
        var assemblyMatchers = new (MatchType, string)[]
        {
            (MatchType.StartsWith, "Dock"),
            (MatchType.StartsWith, "CommunityToolkit"),
            (MatchType.Contains, "TextMate"),
            (MatchType.Contains, "SkiaSharp"),
            (MatchType.StartsWith, "System.Reactive"),
            (MatchType.StartsWith, "MicroCom.Runtime"),
            (MatchType.StartsWith, "ReactiveUI"),
            (MatchType.StartsWith, "Svg."),
            (MatchType.Contains, "Themes"),
            (MatchType.Contains, "Xaml"),
            (MatchType.Contains, "Css"),
            (MatchType.StartsWith, "Avalonia"),
            (MatchType.Contains, "Controls"),
        };
        // These registrations happen before the folder loading at the end of Load, which uses the
        // same loader.
        foreach (var (type, name) in assemblyMatchers)
            _loader.RegisterUiAssembly(type, name);
        
        // Tagged under both keys with DocumentDock so code using either attribute type can find
        // the same dock instance.
        Bind<IAgent, IReplyAgent, CustomDocumentDock>().To<CustomDocumentDock>().InSingletonScope()
            .WithMetadata(injectAgentAttributeFullName, Application.InjectingAgentType.CustomDocumentDock)
            .WithMetadata(injectAgentAttributeFullNameJalmenexGaltenix, JalmenexGaltenix.Infrastructure.InjectingAgentType.DocumentDock);

        // The same presenter plays different roles per key: ProjectTree under the JalmenexGaltenix key,
        // Menu under the Application key.
        Bind(typeof(IAgent), typeof(ProjectTreePresenter))
            .To<ProjectTreePresenter>().InSingletonScope()
            .WithMetadata(injectAgentAttributeFullNameJalmenexGaltenix, JalmenexGaltenix.Infrastructure.InjectingAgentType.ProjectTree)
            .WithMetadata(injectAgentAttributeFullName, Application.InjectingAgentType.ProjectTreePresenter);
        
        // Bound only to itself, so it is never returned as an IAgent.
        Bind<PropertiesPresenter>().ToSelf().InSingletonScope();

        Bind<IFactory, DockFactory>().To<DockFactory>().InSingletonScope();

        Bind<IShowOpenFileDialog>().To<ShowOpenFileDialog>().InSingletonScope();
        Bind<IShowOpenFolderDialog>().To<ShowOpenFolderDialog>().InSingletonScope();
        Bind<IFindProjectFileName>().To<FindProjectFileName>().InSingletonScope();
        
        Bind<ProjectTreeItemNameValidator>().ToSelf().InSingletonScope();
                
        Bind<IAgent<SaveProject>>().To<SaveProjectService>().InSingletonScope();

        // IAgent has many bindings in this module; an unconstrained single Get of IAgent would
        // match all of them and fail in Ninject, so the metadata is what separates them.
        Bind<IAgent>().To<CloseMainViewService>().InSingletonScope()
            .WithMetadata(injectAgentAttributeFullName, Application.InjectingAgentType.CloseMainViewService);
        
        Bind<IAgent<Exception>>().To<ErrorHandler>().InSingletonScope();

        // The plugin error channels are copied with ToArray on first resolution; channels added to
        // the plugin root after that are not part of the singleton.
        Bind<IErrorChannel>().ToMethod(_ => new ErrorChannel(PluginCompositionRoot.Instance.ErrorChannels.ToArray())).InSingletonScope();

        // Serves both agent interfaces from one instance; the synchronous interface is the one
        // handed to the loader calls at the end of Load.
        Bind<IAgent<LogMessage>, ISyncAgent<LogMessage>>().To<Logger>().InSingletonScope();

        Bind(typeof(NewProjectPresenter), typeof(IAgent))
            .ToSelf().InSingletonScope()
            .WithMetadata(injectAgentAttributeFullName, Application.InjectingAgentType.NewProjectPresenter);

        Bind<MainPresenter, IAgent, ISyncAgent>().To<MainPresenter>().InSingletonScope()
                .WithMetadata(injectAgentAttributeFullName, Application.InjectingAgentType.MainPresenter);

        Bind<IAgent>().To<UpdateCodeGenerationStateAggregator>().InSingletonScope()
            .WithMetadata(injectAgentAttributeFullNameJalmenexGaltenix, JalmenexGaltenix.Infrastructure.InjectingAgentType.UpdateCodeGeneration);

        Bind(typeof(IAgent), typeof(OutputPresenter))
            .To<OutputPresenter>().InSingletonScope()
            .WithMetadata(injectAgentAttributeFullNameJalmenexGaltenix, JalmenexGaltenix.Infrastructure.InjectingAgentType.OutputTab);
        
        Bind<IEventHandler, IAgent<IPluginEventHandlerMessage>>().To<PluginEventHandler>().InSingletonScope();
        
        // Domain handlers are started on first resolution, pulling the error handler and logger
        // from the kernel at that moment.
        Bind<IDomainHandlers>().ToMethod(c => Agents.StartDomainHandlers(c.Kernel.Get<IAgent<Exception>>(), c.Kernel.Get<IAgent<LogMessage>>())).InSingletonScope();
        
        Bind<ICancellationAgent>().To<CancellationAgent>().InSingletonScope();
        
        Bind<IReturnAddress>().ToMethod(_ => new ReturnAddress(nameof(CompositionRoot))).InSingletonScope();
        
        // Endpoints are told apart only by name, and names are exact strings: most end in
        // "Context", such as "ProjectTreeContext", but "JalmenexGaltenix" and "ExtensionsBridge" do
        // not.
        Bind<IMessageEndPoint>().To<MessageAdapter>().InSingletonScope().Named(nameof(JalmenexGaltenix));
        Bind<IMessageEndPoint>().To<DeviceCommunication.CompositionRoot>().InSingletonScope()
            .Named($"{nameof(DeviceCommunication)}Context");
        Bind<IMessageEndPoint>().To<ProjectTree.CompositionRoot>().InSingletonScope()
            .Named($"{nameof(ProjectTree)}Context");
        Bind<IMessageEndPoint>().To<PluginsBridge.CompositionRoot>().InSingletonScope()
            .Named($"{nameof(PluginsBridge)}Context");
        Bind<IMessageEndPoint>().To<ExtensionsBridge.CompositionRoot>().InSingletonScope()
            .Named($"{nameof(ExtensionsBridge)}");
        Bind<IMessageEndPoint>().To<ProjectBuilding.CompositionRoot>().InSingletonScope()
            .Named($"{nameof(ProjectBuilding)}Context");
        Bind<IMessageEndPoint>().To<OnlineMode.CompositionRoot>().InSingletonScope()
            .Named($"{nameof(OnlineMode)}Context");
        
        Bind<IAgent>().To<ShowOpenFileDialogPresenter>().InSingletonScope()
            .WithMetadata(injectAgentAttributeFullNameJalmenexGaltenix, JalmenexGaltenix.Infrastructure.InjectingAgentType.ShowOpenFileDialogTab);
        
        Bind<ISettingsProvider>().ToMethod(s =>
        {
            // Load errors reach the error handler through this callback, which resolves it from
            // the kernel only when invoked; the file lives under the per-user app data path.
            return new SettingsProviderBuilder(ex => s.Kernel.Get<IAgent<Exception>>().Send(ex))
                .AddJsonFile(Path.Combine(PathExtensions.UserAppDataPath, "settings.json"))
                .Build();
        }).InSingletonScope();
        
        Bind<IAgent>().To<UnsavedTabsManager>().InSingletonScope()
            .WithMetadata(injectAgentAttributeFullName, Application.InjectingAgentType.UnsavedTabsManager);
        
        Bind<IDisconnectDeviceService>().To<DisconnectDeviceService>().InSingletonScope();

        Bind<IOpenProjectOrchestratorFactory>().To<OpenProjectOrchestratorFactory>().InSingletonScope();
        
        Bind<IAgent<BuildProject>>().To<BuildProjectService>().InSingletonScope();

        Bind<IAgent<WriteProjectToDevice>>().To<WriteProjectToDeviceService>().InSingletonScope();

        // Args become null when Application.Current is null or its lifetime is not a classic
        // desktop lifetime, so the arguments are only seen if first resolution happens after the
        // Avalonia application is running.
        Bind<CommandLineArguments>().ToMethod(_ => new CommandLineArguments((Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Args))
            .InSingletonScope();
        Bind<IAgent<IUpdatesAgentMessages>, ISyncAgent<IUpdatesAgentMessages>>().To<UpdatesAgent>().InSingletonScope();
        Bind<IUpdates>().To<Updates.Updates>().InSingletonScope();

        Bind<IFileSystemManager>().To<FileSystemManager>().InSingletonScope();
        
        Bind<IJoinCommandLineArguments>().To<JoinCommandLineArguments>().InSingletonScope();
        
        Bind<IAgent<LoadApplicationInfo>>().To<LoadApplicationInfoService>().InSingletonScope();

        Bind<IRunProcess>().To<RunProcess>().InSingletonScope();

        // FromCurrentSynchronizationContext is evaluated on first resolution and throws
        // InvalidOperationException if that thread has no synchronization context, so this must
        // first be resolved on a thread that has one.
        Bind<IMessageDispatcherWithConfirmation>()
            .ToMethod(ctx => Agents.StartMessageDispatcherWithConfirmation(ctx.Kernel.Get<IAgent<Exception>>(), ctx.Kernel.Get<IAgent<LogMessage>>(), 7000, TaskScheduler.FromCurrentSynchronizationContext()))
            .InSingletonScope()
            .WithMetadata(injectAgentAttributeFullNameJalmenexGaltenix, JalmenexGaltenix.Infrastructure.InjectingAgentType.MessageDispatcher);

        Bind<IRemoveComponentOrchestratorFactory>().To<RemoveComponentOrchestratorFactory>().InSingletonScope();
        
        Bind<IImportTagsOrchestratorFactory>().To<ImportTagsOrchestratorFactory>().InSingletonScope();        
        
        Bind<ISyncComponentNameOrchestratorFactory>().To<SyncComponentNameOrchestratorFactory>().InSingletonScope();
        
        Bind<IRenameComponentOrchestratorFactory>().To<RenameComponentOrchestratorFactory>().InSingletonScope();
                
        Bind<IRollbackComponentChangesService>().To<RollbackComponentChangesService>().InSingletonScope();

        Bind<IChangeFileNameByComponentNameServiceFactory>().To<ChangeFileNameByComponentNameServiceFactory>().InSingletonScope();

        Bind<ICreateProjectOrchestratorFactory>().To<CreateProjectOrchestratorFactory>().InSingletonScope();

        Bind<IShowDebuggerLocationService>().To<ShowDebuggerLocationService>().InSingletonScope();
        
        Bind<IRemoveAllBreakpointsServiceFactory>().To<RemoveAllBreakpointsServiceFactory>().InSingletonScope();
        
        Bind<IResetAllOrchestratorFactory>().To<ResetAllOrchestratorFactory>().InSingletonScope();
        
        Bind<IAddNewComponentOrchestratorFactory>().To<AddNewComponentOrchestratorFactory>().InSingletonScope();
        
        Bind<ILinkProgramToTaskOrchestratorFactory>().To<LinkProgramsToTaskOrchestratorFactory>().InSingletonScope();
        
        
        // A null kernel goes to the second branch and throws; otherwise folders are resolved
        // relative to the running executable rather than the working directory.
        Kernel.AsOption().Match(kernel =>
        {
            // ThrowIfNone covers both a missing MainModule and a path with no directory part,
            // since either leaves a null here.
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName).AsOption()
                .ThrowIfNone<InvalidOperationException>()
                .Tap(filePath =>
                {
                    // Core services are loaded first because the Tap calls run in order, so plugin
                    // loading below comes after them.
                    _loader.BindCoreServices(kernel, Path.Combine(filePath, "CoreServices"), kernel.Get<ISyncAgent<LogMessage>>());
                })
                .Tap(filePath =>
                {
                    // Plain plugins and extension plugins use different root types and separate
                    // sibling folders, each loaded with the same logger.
                    _loader.BindPlugins<PluginCompositionRoot>(kernel, Path.Combine(filePath, "Plugins"), kernel.Get<ISyncAgent<LogMessage>>());
                    _loader.BindPlugins<ExtensionPluginCompositionRoot>(kernel, Path.Combine(filePath, "ExtensionPlugins"), kernel.Get<ISyncAgent<LogMessage>>());
                });
        }, () => throw new InvalidOperationException());
    }
    
    /// <summary>
    /// Shared by the UI assembly registration and the folder loading in Load, so both work on the
    /// same loader state.
    /// </summary>
    private readonly AssemblyLoader _loader = new(0);
}
