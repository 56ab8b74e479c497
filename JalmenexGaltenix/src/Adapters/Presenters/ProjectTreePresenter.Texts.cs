/*
 * The texts the project tree shows: context-menu entries, removal questions, dialog texts, name
 * checks and the device connection line.
 */
namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

/// <summary>
/// Holds the fixed English texts of the project tree as string constants, and turns an item kind
/// into the noun its messages use. Several constants are composite format strings with {0} and {1}
/// placeholders that a caller fills in, so the order of the arguments matters.
/// </summary>
public static class ProjectTreeTexts
{
    public const string Open = "Open";
    public const string OpenProgram = "Open program";
    public const string Add = "Add";
    public const string Rename = "Rename";
    public const string Remove = "Remove";
    public const string RemoveLink = "Remove link";
    public const string DiscardChanges = "Discard changes";
    public const string LinkPrograms = "Link programs...";
    public const string ImportTags = "Import tags...";
    public const string SyncComponentName = "Rename component after its file";
    public const string ChangeFileName = "Rename file after component";

    /// <summary>
    /// {0} takes a kind noun and {1} the item name; with "program" and "Main" this reads: Remove
    /// program "Main" from the project?
    /// </summary>
    public const string RemoveQuestionFormat = "Remove {0} \"{1}\" from the project?";
    /// <summary>
    /// {0} is the program and {1} the task.
    /// </summary>
    public const string RemoveLinkQuestionFormat = "Remove the link of program \"{0}\" from task \"{1}\"?";
    public const string Ok = "OK";
    public const string Cancel = "Cancel";

    /// <summary>
    /// Takes the task name as {0}, although its name has no Format suffix.
    /// </summary>
    public const string SelectProgramsTitle = "Link programs to task {0}";
    public const string SelectProgramsHint = "Programs to link:";
    public const string NoProgramsToLink = "There is no program left to link to this task.";
    public const string SelectConfiguratorDeviceTitle = "Import tags";
    public const string SelectConfiguratorDeviceHint = "Configurator device to import the tags from:";
    public const string NoConfiguratorDevices = "The project has no configurator device.";

    public const string NameIsEmpty = "Enter a name.";
    /// <summary>
    /// Only states the identifier rule in words; this constant checks nothing itself.
    /// </summary>
    public const string NameIsNotIdentifier = "A name starts with a letter or '_' and holds only letters, digits and '_'.";
    public const string NameAlreadyInUseFormat = "The name \"{0}\" is already in use.";
    public const string NameNotSyncedFormat = "The file \"{0}\" does not match the component name \"{1}\".";
    public const string NameNotSyncedTitle = "Name and file differ";

    public const string NoProject = "No project is open.";
    /// <summary>
    /// Every connection text begins with "Device: ".
    /// </summary>
    public const string DeviceNotConnected = "Device: not connected";
    public const string DeviceConnectionStarted = "Device: connecting...";
    public const string DeviceConnectionFailed = "Device: connection failed";
    public const string DeviceConnected = "Device: connected";
    public const string Running = "running";

    /// <summary>
    /// Matches the kind against the ProjectTreeItem kind constants and returns a lowercase noun.
    /// Any kind not listed, null included, gets "device".
    /// </summary>
    public static string KindName(string kind) => kind switch
    {
        ProjectTreeItem.ProgramKind => "program",
        ProjectTreeItem.FunctionKind => "function",
        ProjectTreeItem.FunctionBlockKind => "function block",
        ProjectTreeItem.TaskManagerKind => "task manager",
        ProjectTreeItem.TaskKind => "task",
        ProjectTreeItem.CommunicationInterfaceKind => "interface",
        ProjectTreeItem.CommunicationComponentKind => "communication component",
        ProjectTreeItem.ConfiguratorDeviceKind => "configurator device",
        _ => "device"
    };
}
