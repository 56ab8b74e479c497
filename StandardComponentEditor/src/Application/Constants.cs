/*
 * The plug-in's fixed names: PluginName is the editor the device target names for standard
 * components ("Editor" of hljtarget.json); ProjectTree stores it as the components' plug-in URN
 * (urn:std_component_editor.plugin), which is the plug-in's DocumentUrn. The component files are
 * kept in ComponentFolder beside the project file.
 */
namespace StandardComponentEditor.Application;

public static class Constants
{
    public const string PluginName = "std_component_editor.plugin";

    public const string ComponentFolder = "StandardComponents";

    public const string ComponentFileExtension = ".json";
}
