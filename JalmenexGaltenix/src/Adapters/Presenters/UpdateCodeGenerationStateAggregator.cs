/*
 * The agent the program binds under the UpdateCodeGeneration role. No part of the program sends it
 * a message yet; one that arrives is reported to the error agent as unhandled.
 */
using AgentModel;
using AgentModel.Contract;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

public sealed class UpdateCodeGenerationStateAggregator(IAgent<Exception> errorHandler) : BaseAgent(errorHandler);
