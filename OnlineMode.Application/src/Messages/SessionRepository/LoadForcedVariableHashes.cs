/*
 * Empty query message asking for the hashes of forced variables.
 */
namespace OnlineMode.Application.Messages.SessionRepository
{
    internal sealed class LoadForcedVariableHashes
    {
        public LoadForcedVariableHashes()
        {
        }
    }
}
