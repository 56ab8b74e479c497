/*
 * A channel errors are reported on: the plug-ins' channels are collected in
 * PluginCompositionRoot.Instance.ErrorChannels, and the IDE reports an error to all of them at once.
 */
namespace EditorModule.MessageSystem;

public interface IErrorChannel
{
    Task Send(Exception exception);
}
