/*
 * Reads a device target package through ITargetParser (TargetParser.Parser) and hands the
 * description to ReadTargetPackage's OnSuccess; a package that cannot be read goes to the error
 * agent and then to OnFailure.
 */
using AgentModel;
using AgentModel.Contract;
using ProjectTree.Application.Messages;
using TargetParser;

namespace ProjectTree.Infrastructure.Details.DeviceTarget;

internal sealed class TargetSerializer : BaseAgent
{
    public TargetSerializer(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, ITargetParser parser)
        : base(errorHandler, logAgent)
    {
        RegisterHandler<ReadTargetPackage>(async c =>
        {
            DeviceTargetDescription description;
            try
            {
                description = await parser.Parse(c.PackageFileName);
            }
            catch (Exception ex)
            {
                await errorHandler.Send(ex);
                await c.OnFailure();
                return;
            }

            await c.OnSuccess(description);
        });
    }
}
