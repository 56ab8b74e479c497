/*
 * The kinds of project components. A component's kind comes from the group of its target
 * component when the group is named like a kind (compared without case: "Program", "Task",
 * "ConfiguratorDevice"...); otherwise from its editor as the source generator reads it
 * ("programm_editor.plugin" makes a program, "task_editor.plugin" a task, a leading "vendor."
 * part dropped); otherwise ("PLC", "Device", any other group) it is a device.
 */
namespace ProjectTree.Application.Domain;

public enum ComponentKind
{
    Device,
    Program,
    Function,
    FunctionBlock,
    TaskManager,
    Task,
    CommunicationInterface,
    CommunicationComponent,
    ConfiguratorDevice
}

public static class ComponentKinds
{
    public static ComponentKind Of(string group, string editor)
    {
        if (Enum.TryParse<ComponentKind>(group, ignoreCase: true, out var kind) && Enum.IsDefined(kind) && !int.TryParse(group, out _))
            return kind;

        var firstDot = editor.IndexOf('.');
        var editorName = firstDot != -1 && editor.IndexOf('.', firstDot + 1) != -1 ? editor[(firstDot + 1)..] : editor;
        return editorName switch
        {
            "programm_editor.plugin" => ComponentKind.Program,
            "task_editor.plugin" => ComponentKind.Task,
            _ => ComponentKind.Device
        };
    }

    /// <summary>
    /// Programs, functions and function blocks: the components with a source file.
    /// </summary>
    public static bool IsPou(this ComponentKind kind) =>
        kind is ComponentKind.Program or ComponentKind.Function or ComponentKind.FunctionBlock;
}
