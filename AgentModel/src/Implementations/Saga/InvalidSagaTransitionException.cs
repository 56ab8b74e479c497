/*
 * Exception type for a saga transition that is not allowed, with an optional message.
 */
using System;

namespace AgentModel.Implementations.Saga
{
    internal class InvalidSagaTransitionException : Exception
    {
        internal InvalidSagaTransitionException()
        {
        }

        internal InvalidSagaTransitionException(string message) : base(message)
        {
        }
    }
}
