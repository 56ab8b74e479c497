/*
 * Exception carrying a message and, optionally, the inner exception that caused it.
 */
using System;

namespace AgentModel.Implementations;

public class FailedCompensationException : Exception
{
    public FailedCompensationException(string message) : base(message)
    {
    }

    public FailedCompensationException(string message, Exception inner) : base(message, inner)
    {
    }
}
