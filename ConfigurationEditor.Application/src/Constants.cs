/*
 * Holds shared identifiers: the URN namespace identifier, the resource names of the editor
 * extensions and the save folder name.
 */
using UniformResourceName;

namespace ConfigurationEditor.Application;

public class Constants
{
    /// <summary>
    /// Not readonly; EventBroadcastService reads it once in its constructor to build its URN.
    /// </summary>
    public static Nid NamespaceIdentifier = new Nid("configuratorV2");

    internal const string OnlineDeviceAddingResourceName = "online_device_adding_editor.extension";
    internal const string OfflineDeviceAddingResourceName = "offline_device_adding_editor.extension";

    internal const string ServiceButtonDeviceAddingResourceName = "service_button_device_adding_editor.extension";
    public static string ParameterTreeResourceName => "parameter_tree_editor.extension";

    public static string SaveFolder => "Configurator";
}
