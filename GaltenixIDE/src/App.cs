/*
 * The Avalonia application. Initialize adds the Fluent and Dock themes. When the framework is up
 * (the desktop lifetime exists, so the command line is known) it composes the kernel of
 * MainInjectModule on the UI thread and resolves what must start there: the shell's dispatcher
 * and the plug-ins, whose view locators it adds (a plug-in that fails is reported); the settings
 * provider is made on a pool thread before them. Then it shows the main window with the main
 * presenter and the dock, and opens the project file given on the command line.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using AgentModel.Contract;
using AgentModel.Implementations;
using DotnetApplicationSettings;
using Dock.Avalonia.Themes.Fluent;
using EditorModule.MessageSystem;
using JalmenexGaltenix.Infrastructure;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;
using JalmenexGaltenix.Infrastructure.Details;
using JalmenexGaltenix.Views;
using FunctionalProgramming;
using Ninject;

namespace CompositionRoot;

public sealed class App : Avalonia.Application
{
    private IKernel? _kernel;

    public override void Initialize()
    {
        RequestedThemeVariant = ThemeVariant.Light;
        Styles.Add(new FluentTheme());
        Styles.Add(new DockFluentTheme());
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var kernel = _kernel = new StandardKernel(new MainInjectModule());
            // The shell's program editor takes part like a plug-in (urn:programm_editor.plugin).
            kernel.Bind<PluginCompositionRoot>().To<JalmenexGaltenix.Infrastructure.ProgramEditor.ProgramEditorCompositionRoot>().InSingletonScope();

            // Its task scheduler is the one of the thread that first resolves it: this UI thread.
            kernel.Get<IMessageDispatcherWithConfirmation>();

            // The settings file starts loading when the provider is first resolved; made on a pool
            // thread, that load does not wait for this UI thread, which plug-ins may block while
            // they read a setting at their start.
            Task.Run(() => kernel.Get<ISettingsProvider>()).GetAwaiter().GetResult();

            // A plug-in that fails to start is reported (Output) and the program goes on without
            // the plug-ins' views.
            try
            {
                foreach (var plugin in kernel.GetAll<PluginCompositionRoot>())
                    DataTemplates.Add(plugin.ViewLocator);
                foreach (var extension in kernel.GetAll<ExtensionPluginCompositionRoot>())
                    DataTemplates.Add(extension.ViewLocator);
            }
            catch (Exception exception)
            {
                kernel.Get<IAgent<Exception>>().Send(exception);
            }

            var presenter = kernel.Get<MainPresenter>();
            var window = new MainWindow(presenter, kernel.Get<DockFactory>());
            desktop.MainWindow = window;

            var projectFileName = kernel.Get<CommandLineArguments>().ProjectFileName;
            if (projectFileName.IsSome)
                window.Opened += async (_, _) => await presenter.OpenProject(Path.GetFullPath(projectFileName.Unwrap()));
        }

        base.OnFrameworkInitializationCompleted();
    }
}
