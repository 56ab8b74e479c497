/*
 * The program's error channel: reports an error to every plug-in error channel it was built with
 * (the program takes them from PluginCompositionRoot.Instance.ErrorChannels at first use).
 */
using EditorModule.MessageSystem;

namespace JalmenexGaltenix.Infrastructure.Details;

public sealed class ErrorChannel(IErrorChannel[] channels) : IErrorChannel
{
    public Task Send(Exception exception) =>
        Task.WhenAll(channels.Select(channel => channel.Send(exception)));
}
