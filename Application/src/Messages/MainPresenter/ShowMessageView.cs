/*
 * Asks for a text message to be shown. The header, of a type the caller chooses, goes to the base
 * Message, and the sending agent is kept.
 */
using AgentModel.Contract;
using AgentModel.Messages;

namespace Application.Messages.MainPresenter
{
    public class ShowMessageView<THeader> : Message<THeader>
    {
        public ShowMessageView(THeader header, string message, IAgent sender)
            : base(header)
        {
            Message = message;
            Sender = sender;
        }

        public string Message { get; }

        public IAgent Sender { get; }
    }
}
