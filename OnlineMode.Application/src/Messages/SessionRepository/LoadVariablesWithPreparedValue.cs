/*
 * Empty query message asking for the variables that have a prepared value.
 */
namespace OnlineMode.Application.Messages.SessionRepository
{
    internal sealed class LoadVariablesWithPreparedValue
    {
        public LoadVariablesWithPreparedValue()
        {
        }
    }
}
