// ReSharper disable once CheckNamespace

namespace AgentModel.Implementations.Saga;

internal class StepOptions
{
    internal bool IsReadOnly { get; set; }
    /// <summary>
    /// Steps are critical unless set otherwise, while the other flags start false.
    /// </summary>
    internal bool IsCritical { get; set; } = true;
    internal bool ContinueOnError { get; set; }

    public StepOptions()
    {
    }
}
