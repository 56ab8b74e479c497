/*
 * The device target of the open project as read from its package: which components exist, what
 * their kinds and editors are and which children their connectors take. It answers the questions
 * of the add and link checks and names the plug-in of a component.
 */
using AgentModel;
using TargetParser;
using UniformResourceName;

namespace ProjectTree.Application.Domain.DeviceTarget;

public sealed class DeviceTarget(DeviceTargetDescription description) : AggregateRoot<string>
{
    public DeviceTargetDescription Description { get; } = description;

    public override string UniqueId => Description.Metadata.Id;

    public string Version => Description.Metadata.Version ?? string.Empty;

    public TargetComponentDescription? FindComponent(string targetComponentId) => Description.FindComponent(targetComponentId);

    public ComponentKind KindOf(TargetComponentDescription component) => ComponentKinds.Of(component.Group, component.Editor);

    /// <summary>
    /// The plug-in URN of a component: its Editor read as "urn:&lt;Editor&gt;", so
    /// "configuratorV2:parameter_tree_editor.extension" has the NID configuratorV2 and
    /// "programm_editor.plugin" has none.
    /// </summary>
    public static Urn PluginUrnOf(TargetComponentDescription component) =>
        Urn.TryParse("urn:" + component.Editor, out var urn) ? urn : default;

    /// <summary>
    /// The connectors of the parent component that take the child component.
    /// </summary>
    public IEnumerable<TargetConnectorDescription> ConnectorsTaking(TargetComponentDescription parent, TargetComponentDescription child) =>
        (parent.Connectors ?? []).Where(connector => connector.IsAccepting(child));
}
