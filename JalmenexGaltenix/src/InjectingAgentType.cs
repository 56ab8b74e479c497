/*
 * The roles under which the program tags the shell's same-interface bindings (metadata key: the
 * full name of JalmenexGaltenix.Infrastructure.InjectAgentAttribute).
 */
namespace JalmenexGaltenix.Infrastructure;

public enum InjectingAgentType
{
    DocumentDock,
    ProjectTree,
    UpdateCodeGeneration,
    OutputTab,
    ShowOpenFileDialogTab,
    MessageDispatcher
}
