/*
 * Exception whose message is the EventStreamNotCreated resource text formatted with the stream
 * name.
 */
using AgentModel.Properties;

namespace AgentModel
{
    using System;

    public class EventStreamNotCreatedException: Exception
    {
        public EventStreamNotCreatedException(string streamName)
            : base(string.Format(Resources.EventStreamNotCreated, streamName))
        {
        }
    }
}
