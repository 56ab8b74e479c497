/*
 * A named folder of a device configuration: its parameters and its child catalogues.
 */
namespace ConfigurationEditor.DeviceCommunication;

public class ParameterCatalogue
{
    public string Name { get; set; } = string.Empty;

    public AccessRights AccessRights { get; set; }

    public List<ParameterCatalogue> Children { get; set; } = [];

    public List<Parameter> Parameters { get; set; } = [];

    internal void CollectParameters(List<Parameter> target)
    {
        target.AddRange(Parameters);
        foreach (var child in Children)
            child.CollectParameters(target);
    }
}
