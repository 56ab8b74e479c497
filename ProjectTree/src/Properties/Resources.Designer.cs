/*
 * The texts of ProjectTree's refusals and errors and of its build and write-to-device log
 * (Resources.resx), read through a ResourceManager named "ProjectTree.Properties.Resources".
 */
#nullable enable
using System.Globalization;
using System.Resources;

namespace ProjectTree.Properties;

internal static class Resources
{
    private static ResourceManager? _resourceManager;

    internal static ResourceManager ResourceManager =>
        _resourceManager ??= new ResourceManager("ProjectTree.Properties.Resources", typeof(Resources).Assembly);

    internal static CultureInfo? Culture { get; set; }

    /// <summary>
    /// Looks up a localized string similar to Build of the project {0} failed.
    /// </summary>
    internal static string BuildFailed => ResourceManager.GetString("BuildFailed", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to fort build ended with exit code {0}.
    /// </summary>
    internal static string BuildFortFailed => ResourceManager.GetString("BuildFortFailed", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to fort could not be run: {0}
    /// </summary>
    internal static string BuildFortNotRun => ResourceManager.GetString("BuildFortNotRun", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to Generating the sources into {0}.
    /// </summary>
    internal static string BuildGeneratingSources => ResourceManager.GetString("BuildGeneratingSources", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to Building the application with fort into {0}.
    /// </summary>
    internal static string BuildRunningFort => ResourceManager.GetString("BuildRunningFort", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to Source generation failed: {0}
    /// </summary>
    internal static string BuildSourceGenerationFailed => ResourceManager.GetString("BuildSourceGenerationFailed", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to {0} source files generated.
    /// </summary>
    internal static string BuildSourcesGenerated => ResourceManager.GetString("BuildSourcesGenerated", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to Build of the project {0} (revision {1}) for the target {2} started.
    /// </summary>
    internal static string BuildStarted => ResourceManager.GetString("BuildStarted", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to Build succeeded: {0} ({1}).
    /// </summary>
    internal static string BuildSucceeded => ResourceManager.GetString("BuildSucceeded", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to A component with the id {0} is already in the project.
    /// </summary>
    internal static string ComponentAlreadyExists => ResourceManager.GetString("ComponentAlreadyExists", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to "{0}" cannot be added to "{1}".
    /// </summary>
    internal static string ComponentCannotBeAddedHere => ResourceManager.GetString("ComponentCannotBeAddedHere", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to "{1}" cannot take more "{0}": the limit is {2}.
    /// </summary>
    internal static string ComponentLimitReached => ResourceManager.GetString("ComponentLimitReached", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The component {0} is not in the project.
    /// </summary>
    internal static string ComponentNotFound => ResourceManager.GetString("ComponentNotFound", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The file name "{0}" is already in use.
    /// </summary>
    internal static string FileNameAlreadyInUse => ResourceManager.GetString("FileNameAlreadyInUse", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The name "{0}" is already in use.
    /// </summary>
    internal static string NameAlreadyInUse => ResourceManager.GetString("NameAlreadyInUse", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The new name of "{0}" is empty.
    /// </summary>
    internal static string NameIsEmpty => ResourceManager.GetString("NameIsEmpty", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to No project is open.
    /// </summary>
    internal static string NoProjectOpened => ResourceManager.GetString("NoProjectOpened", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to "{0}" is not a communication component.
    /// </summary>
    internal static string NotACommunicationComponent => ResourceManager.GetString("NotACommunicationComponent", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to "{0}" is not a configurator device.
    /// </summary>
    internal static string NotAConfiguratorDevice => ResourceManager.GetString("NotAConfiguratorDevice", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to "{0}" is not a task.
    /// </summary>
    internal static string NotATask => ResourceManager.GetString("NotATask", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to Online mode
    /// </summary>
    internal static string OnlineModeHeader => ResourceManager.GetString("OnlineModeHeader", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The program "{0}" is already linked to the task "{1}".
    /// </summary>
    internal static string ProgramAlreadyLinked => ResourceManager.GetString("ProgramAlreadyLinked", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The task "{0}" cannot run more than {1} programs.
    /// </summary>
    internal static string ProgramLinkLimitReached => ResourceManager.GetString("ProgramLinkLimitReached", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The program "{0}" is not linked to the task "{1}".
    /// </summary>
    internal static string ProgramLinkNotFound => ResourceManager.GetString("ProgramLinkNotFound", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The project has no program "{0}".
    /// </summary>
    internal static string ProgramNotFound => ResourceManager.GetString("ProgramNotFound", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The project {0} was saved by the IDE version {1}, which is newer than this one ({2}).
    /// </summary>
    internal static string ProjectMadeByNewerIde => ResourceManager.GetString("ProjectMadeByNewerIde", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The device target has no component "{0}".
    /// </summary>
    internal static string TargetComponentNotFound => ResourceManager.GetString("TargetComponentNotFound", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The device target {0} has no component of group PLC.
    /// </summary>
    internal static string TargetHasNoRoot => ResourceManager.GetString("TargetHasNoRoot", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The target package {0} holds the target "{1}", not "{2}".
    /// </summary>
    internal static string TargetIdMismatch => ResourceManager.GetString("TargetIdMismatch", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The device target of the project is not loaded.
    /// </summary>
    internal static string TargetNotLoaded => ResourceManager.GetString("TargetNotLoaded", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The target package "{0}" is not in the Targets folder.
    /// </summary>
    internal static string TargetPackageNotFound => ResourceManager.GetString("TargetPackageNotFound", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to Writing the project {0} to the device failed: {1}
    /// </summary>
    internal static string WriteFailed => ResourceManager.GetString("WriteFailed", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The project was not written to the device: it could not be built.
    /// </summary>
    internal static string WriteNotBuilt => ResourceManager.GetString("WriteNotBuilt", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to Writing the project {0} to the device: {1}.
    /// </summary>
    internal static string WriteStarted => ResourceManager.GetString("WriteStarted", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The project {0} was written to the device.
    /// </summary>
    internal static string WriteSucceeded => ResourceManager.GetString("WriteSucceeded", Culture)!;

    /// <summary>
    /// Looks up a localized string similar to The file {0} is not a project file (.galtenix).
    /// </summary>
    internal static string WrongProjectFileExtension => ResourceManager.GetString("WrongProjectFileExtension", Culture)!;
}
