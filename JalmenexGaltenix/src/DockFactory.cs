/*
 * Builds the main window's dock: the project tree on the left, the editor tabs (the document dock)
 * in the middle above the Output tool, and the Properties tool on the right. A shell presenter that
 * is itself a dockable is used as it is; any other is shown in a tool whose content is the view
 * the ViewLocator finds for it.
 */
using AgentModel.Contract;
using Avalonia.Controls;
using Dock.Model.Avalonia;
using Dock.Model.Avalonia.Controls;
using Dock.Model.Controls;
using Dock.Model.Core;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Infrastructure;

public sealed class DockFactory(
    CustomDocumentDock documents,
    [InjectAgent(InjectingAgentType.ProjectTree)] IAgent projectTree,
    [InjectAgent(InjectingAgentType.OutputTab)] IAgent output,
    PropertiesPresenter properties) : Factory
{
    public override IRootDock CreateLayout()
    {
        var projectTreeTool = AsTool(projectTree, "ProjectTree", "Project");
        var propertiesTool = AsTool(properties, "Properties", "Properties");
        var outputTool = AsTool(output, "Output", "Output");

        var left = new ToolDock
        {
            Id = "LeftTools",
            Proportion = 0.22,
            Alignment = Alignment.Left,
            VisibleDockables = CreateList(projectTreeTool),
            ActiveDockable = projectTreeTool
        };
        var right = new ToolDock
        {
            Id = "RightTools",
            Proportion = 0.2,
            Alignment = Alignment.Right,
            VisibleDockables = CreateList(propertiesTool),
            ActiveDockable = propertiesTool
        };
        var bottom = new ToolDock
        {
            Id = "BottomTools",
            Proportion = 0.28,
            Alignment = Alignment.Bottom,
            VisibleDockables = CreateList(outputTool),
            ActiveDockable = outputTool
        };

        documents.IsCollapsable = false;
        documents.VisibleDockables ??= CreateList<IDockable>();

        var center = new ProportionalDock
        {
            Id = "Center",
            Orientation = Orientation.Vertical,
            IsCollapsable = false,
            VisibleDockables = CreateList<IDockable>(documents, new ProportionalDockSplitter(), bottom),
            ActiveDockable = documents
        };
        var main = new ProportionalDock
        {
            Id = "Main",
            Orientation = Orientation.Horizontal,
            IsCollapsable = false,
            VisibleDockables = CreateList<IDockable>(left, new ProportionalDockSplitter(), center, new ProportionalDockSplitter(), right),
            ActiveDockable = center
        };

        var root = CreateRootDock();
        root.Id = "Root";
        root.IsCollapsable = false;
        root.VisibleDockables = CreateList<IDockable>(main);
        root.ActiveDockable = main;
        root.DefaultDockable = main;
        return root;
    }

    private static IDockable AsTool(object presenter, string id, string title) =>
        presenter as IDockable ?? new Tool
        {
            Id = id,
            Title = title,
            CanClose = false,
            CanFloat = false,
            Content = new Func<IServiceProvider, object>(_ => ViewLocator.BuildView(presenter) ?? new TextBlock { Text = title })
        };
}
