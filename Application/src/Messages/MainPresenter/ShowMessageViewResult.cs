/*
 * Answer to a shown message, with the same kind of generic header. Result is a nullable boolean,
 * so null is distinct from true and false.
 */
using AgentModel.Contract;
using AgentModel.Messages;

namespace Application.Messages.MainPresenter
{
    public class ShowMessageViewResult<THeader> : Message<THeader>
    {
        public ShowMessageViewResult(THeader header, bool? result, IAgent mainPresenter)
            : base(header)
        {
            Result = result;
            MainPresenter = mainPresenter;
        }

        public bool? Result { get; }

        public IAgent MainPresenter { get; }
    }
}
