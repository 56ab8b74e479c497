/*
 * The program editor's receiver of the messages the plug-ins bridge hands to it (IMessageConsumer).
 * ResetCommand (before another project is created or opened) forgets the tabs, breakpoints and
 * online state and stops the language server; a created project or a connected device starts the
 * language server for the open project (in the background: it asks ProjectTree). The online-mode
 * commands are answered while they are handled: EnableOnlineModeCommand with a value channel per
 * debuggable component and the breakpoints that can be set, RequestBreakpointsCommand with all
 * breakpoints; the others remove all breakpoints, remove online variables, mark, unmark or show
 * the debugger's location. The variable events of the IDE show what became of a value the user
 * gave. Other messages are not for the program editor and are ignored.
 */
using EditorModule.Messages.Commands;
using EditorModule.Messages.Commands.OnlineMode;
using EditorModule.Messages.Events;
using EditorModule.Messages.Events.OnlineMode;
using EditorModule.MessageSystem;

namespace JalmenexGaltenix.Infrastructure.ProgramEditor;

internal sealed class ProgramEditorMessageConsumer(ProgramEditors editors) : IMessageConsumer
{
    public Task Handle(object message)
    {
        switch (message)
        {
            case ResetCommand:
                return editors.Reset();
            case ProjectCreatedEvent:
            case DeviceConnectedEvent:
                editors.Observe(editors.LanguageServer.EnsureStarted());
                return Task.CompletedTask;
            case EnableOnlineModeCommand c:
                editors.EnableOnlineMode(c);
                return Task.CompletedTask;
            case DisableOnlineModeCommand:
                editors.DisableOnlineMode();
                return Task.CompletedTask;
            case RequestBreakpointsCommand c:
                c.AddBreakpoints(editors.AllBreakpoints());
                return Task.CompletedTask;
            case RemoveAllBreakpointsCommand:
                editors.RemoveAllBreakpoints();
                return Task.CompletedTask;
            case RemoveOnlineVariablesCommand c:
                editors.RemoveOnlineVariables(c.ComponentUId, c.VariableIds);
                return Task.CompletedTask;
            case UpdateDebuggerLocationCommand c:
                editors.UpdateDebuggerLocation(c.ComponentUId, c.Range);
                return Task.CompletedTask;
            case RemoveDebuggerMarkerCommand c:
                editors.RemoveDebuggerMarker(c.ComponentUId);
                return Task.CompletedTask;
            case ShowDebuggerLocationCommand:
                editors.ShowDebuggerLocation();
                return Task.CompletedTask;
            case VariableReadyToWriteToDeviceEvent e:
                editors.ShowVariableState(e.ComponentUId, e.VariableUId, "prepared", clearPreparedValue: false);
                return Task.CompletedTask;
            case VariableWrittenEvent e:
                editors.ShowVariableState(e.ComponentUId, e.VariableUId, "written", clearPreparedValue: true);
                return Task.CompletedTask;
            case VariableValueParsingFailedEvent e:
                editors.ShowVariableState(e.ComponentUId, e.VariableUId, e.ErrorMessage ?? "refused", clearPreparedValue: true);
                return Task.CompletedTask;
            default:
                return Task.CompletedTask;
        }
    }
}
