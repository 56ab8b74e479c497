/*
 * Immutable value handed to an add-component orchestrator: the parent and target to add under, the
 * template and display name to show, the project tree presenter it talks to, and the header it
 * completes when the flow ends.
 */
using System;
using AgentModel.Contract;
using AgentModel.Messages;

namespace Application.AddNewComponentSaga;

public readonly struct AddNewComponentContext(
    Guid parentComponentUId,
    string targetComponentId,
    CompletionHeader header,
    IAgent projectTreePresenter,
    string templateName,
    string displayName
)
{
    internal Guid ParentComponentUId { get; } = parentComponentUId;
    internal string TargetComponentId { get; } = targetComponentId;
    internal string TemplateName { get; } = templateName;
    internal string DisplayName { get; } = displayName;
    internal IAgent ProjectTreePresenter { get; } = projectTreePresenter;
    internal CompletionHeader Header { get; } = header;
}
