/*
 * Asks the document dock to open (or bring forward) the editor tab of a component, made by the
 * plug-in of that URN. The sender passes the reply channel; the constructor wraps it into the
 * header the handler reads.
 */
using JalmenexGaltenix.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;
using UniformResourceName;

namespace JalmenexGaltenix.Messages.Commands;

public class OpenComponentEditorTabCommand(
    IMessageChannel<OpenComponentEditorTabResult> channel,
    Urn pluginUrn,
    Guid componentUId)
    : Command<ReturnAddressHeader<OpenComponentEditorTabResult>>(
        new ReturnAddressHeader<OpenComponentEditorTabResult>(channel))
{
    public Urn PluginUrn { get; } = pluginUrn;

    public Guid ComponentUId { get; } = componentUId;
}
