/*
 * Enum whose Idle member is explicitly zero, so default(Operation) is Idle.
 */
namespace AgentModel.Implementations;

internal enum Operation
{
    Idle = 0,
    SendWrite,
    SendRead
}
