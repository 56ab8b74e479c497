// ReSharper disable once CheckNamespace

using FunctionalProgramming;

namespace AgentModel.Implementations.Saga;

internal readonly struct SagaStep
{
    internal string Name { get; init; }
    internal Func<Task> Execute { get; init; }
    internal Option<Func<Task>> Compensate { get; init; }
    internal bool IsPivot { get; init; }
    internal bool IsReadOnly { get; init; }
    internal bool IsRepeatable { get; init; }

    /// <summary>
    /// A default-constructed step has a null Name, so this tells an unset step apart from a
    /// configured one whatever its other properties hold.
    /// </summary>
    internal bool IsEmpty() => this.Name == null;
}
