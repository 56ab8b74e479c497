/*
 * A message for one plug-in: the URN of the documents it makes, and the editor message to hand to
 * its consumers.
 */
using UniformResourceName;

namespace PluginsBridge.Application.Messages.PluginsAdapter;

public sealed class ForwardMessage(Urn urn, object message)
{
    public Urn Urn { get; } = urn;

    public object Message { get; } = message;
}
