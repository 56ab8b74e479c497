/*
 * Command with no data, naming the release of every forced variable.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class UnforceAllVariables : AggregateCommand;
