/*
 * Asks for a message box to be shown, described by the wrapped MessageData.
 */
using AgentModel.Contract;
using Application.Messages;

namespace Application.Messages.ProjectTree
{
    public sealed class ShowMessageView
    {
        public ShowMessageView(MessageData message) => Message = message;

        public MessageData Message { get; }       
    }
}
