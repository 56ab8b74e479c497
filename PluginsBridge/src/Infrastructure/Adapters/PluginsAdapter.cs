/*
 * Hands editor messages to the loaded plug-ins through their message consumers: Forward to the
 * plug-in a URN names (the one whose document factory has that URN; none is an error), Broadcast
 * to every plug-in. Every consumer of a plug-in gets the message and ignores what it does not
 * handle; the returned task ends when all consumers have handled it and fails if one failed.
 */
using EditorModule.MessageSystem;
using PluginsBridge.Application.Messages.PluginsAdapter;

namespace PluginsBridge.Infrastructure.Adapters;

internal sealed class PluginsAdapter(LoadedPlugins loadedPlugins)
{
    public Task Forward(ForwardMessage forwardMessage)
    {
        var plugins = loadedPlugins.PluginsOf(forwardMessage.Urn).ToArray();

        return plugins.Length == 0
            ? Task.FromException(new InvalidOperationException(
                $"No loaded plug-in makes the documents of {forwardMessage.Urn}; {forwardMessage.Message.GetType().FullName} was not delivered."))
            : Deliver(plugins, forwardMessage.Message);
    }

    public Task Broadcast(object message) => Deliver(loadedPlugins.Plugins, message);

    private static async Task Deliver(IEnumerable<PluginCompositionRoot> plugins, object message) =>
        await Task.WhenAll(plugins
            .SelectMany(plugin => plugin.GetMessageConsumersV2())
            .Select(consumer => consumer.Handle(message)));
}
