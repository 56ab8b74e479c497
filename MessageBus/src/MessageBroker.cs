/*
 * The bus of the program, built by Ninject. It finds the named IMessageEndPoints in the kernel when
 * a message is sent (not in its constructor: the endpoints take the broker in theirs). A command
 * (any message but an event) goes to the endpoint named "<first namespace segment>Context", else
 * to the one named "<first namespace segment>": ProjectTree.Messages.Commands.X goes to
 * "ProjectTreeContext", JalmenexGaltenix.Messages.X to "JalmenexGaltenix". An event goes to every
 * endpoint whose CanHandle is true (none is no error). An exception thrown by an endpoint's handler goes to that
 * endpoint's UnhandledError; a command no endpoint takes goes to the error agent as an exception.
 */
using AgentModel.Contract;
using Ninject;

namespace MessageBus;

public class MessageBroker(IKernel kernel, IAgent<Exception> errorHandler) : IMessageBus
{
    private const string ContextSuffix = "Context";

    public Task Send(Message message) =>
        message is Event @event ? Publish(@event) : SendCommand(message);

    private async Task SendCommand(Message command)
    {
        var segment = FirstNamespaceSegment(command.GetType());
        IMessageEndPoint? endPoint;
        try
        {
            endPoint = FindEndPoint(segment + ContextSuffix) ?? FindEndPoint(segment);
        }
        catch (Exception exception)
        {
            await errorHandler.Send(exception);
            return;
        }

        if (endPoint is null)
            await errorHandler.Send(new InvalidOperationException(
                $"No message endpoint named \"{segment}{ContextSuffix}\" or \"{segment}\" for {command.GetType().FullName}."));
        else
            await Deliver(endPoint, command);
    }

    private async Task Publish(Event @event)
    {
        var endPoints = (await AllEndPoints()).Where(endPoint => endPoint.CanHandle(@event));
        await Task.WhenAll(endPoints.Select(endPoint => Deliver(endPoint, @event)));
    }

    private static async Task Deliver(IMessageEndPoint endPoint, Message message)
    {
        try
        {
            await endPoint.Handle(message);
        }
        catch (Exception exception)
        {
            await endPoint.UnhandledError(exception);
        }
    }

    private IMessageEndPoint? FindEndPoint(string name) =>
        kernel.GetBindings(typeof(IMessageEndPoint)).Any(binding => binding.Metadata.Name == name)
            ? kernel.Get<IMessageEndPoint>(name)
            : null;

    /// <summary>
    /// Every bound endpoint, built one binding at a time, so an endpoint that cannot be built is
    /// reported to the error agent and the event still reaches the others.
    /// </summary>
    private async Task<List<IMessageEndPoint>> AllEndPoints()
    {
        var endPoints = new List<IMessageEndPoint>();
        foreach (var binding in kernel.GetBindings(typeof(IMessageEndPoint)))
        {
            try
            {
                endPoints.Add(kernel.Get<IMessageEndPoint>(metadata => ReferenceEquals(metadata, binding.Metadata)));
            }
            catch (Exception exception)
            {
                await errorHandler.Send(exception);
            }
        }

        return endPoints;
    }

    private static string FirstNamespaceSegment(Type messageType)
    {
        var ns = messageType.Namespace ?? string.Empty;
        var dot = ns.IndexOf('.');
        return dot < 0 ? ns : ns[..dot];
    }
}
