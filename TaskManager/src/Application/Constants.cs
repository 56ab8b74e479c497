/*
 * The names of the plug-in's two document kinds. ProjectTree stores a component's plug-in URN as
 * "urn:" + the Editor of its target component, so the task manager's components carry
 * urn:task_manager_editor.plugin and the tasks urn:task_editor.plugin; the document factories have
 * these URNs, and the events the plug-in raises name the URN of the document kind they concern.
 */
using UniformResourceName;

namespace TaskManager.Application;

public static class Constants
{
    public const string TaskManagerPluginName = "task_manager_editor.plugin";

    public const string TaskPluginName = "task_editor.plugin";

    public static readonly Urn TaskManagerPluginUrn = Urn.FromNss(TaskManagerPluginName);

    public static readonly Urn TaskPluginUrn = Urn.FromNss(TaskPluginName);

    /// <summary>
    /// The extension of the file a task is kept in ("&lt;project folder&gt;/&lt;task id&gt;.task"
    /// when ProjectTree names no file for it).
    /// </summary>
    public const string TaskFileExtension = ".task";

    /// <summary>
    /// The image keys of a program link's state, carried by the link valid/invalid events.
    /// </summary>
    public const string ValidProgramLinkImage = "ProgramLink";

    public const string InvalidProgramLinkImage = "ProgramLinkInvalid";
}
