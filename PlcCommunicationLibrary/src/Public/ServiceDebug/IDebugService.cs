/*
 * Debugging the PLC's application through a session: start and stop debugging, process and task
 * state, breakpoints by position or entry name, stepping, and reading and writing variables.
 */
namespace PlcCommunicationLibrary.Public.ServiceDebug;

public interface IDebugService
{
    /// <summary>
    /// StartDebug and StopDebug, unlike most members here, require a cancellation token from the
    /// caller instead of defaulting one.
    /// </summary>
    Task StartDebug(CancellationToken cancel);
    Task<ProcessInfo> GetDebugProcessInfo(int FramesDeepMax, CancellationToken cancellationToken = default);
    Task StopDebug(CancellationToken token);
    /// <summary>
    /// Both breakpoint setters return an int, and ResetBreakPoint takes an int id and reports its
    /// outcome as a bool.
    /// </summary>
    Task<int> SetBreakPointByPosition(int LineNumber, string fullFileName, CancellationToken cancellationToken = default);
    Task<int> SetBreakPointByName(string NameOfEntry, CancellationToken cancellationToken = default);
    Task<bool> ResetBreakPoint(int id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The step calls and Resume each act on one task chosen by its id, while Continue names no
    /// task.
    /// </summary>
    Task StepInto(int TaskID, CancellationToken cancellationToken = default);
    Task StepOut(int TaskID, CancellationToken cancellationToken = default);
    Task StepOver(int TaskID, CancellationToken cancellationToken = default);
    Task Resume(int TaskID, CancellationToken cancellationToken = default);
    Task Continue(CancellationToken cancellationToken = default);
    /// <summary>
    /// Each returned BreakPointLocation holds the file and line read from the JSON keys Source and
    /// Line.
    /// </summary>
    Task<IReadOnlyCollection<BreakPointLocation>> GetValidBreakPoints(string fileName, CancellationToken cancellationToken = default);
    Task<IReadOnlyCollection<DebugVariable>> GetVariables(IReadOnlyCollection<string> AskingVariablesList, int FrameID = -1, CancellationToken cancellationToken = default);
    /// <summary>
    /// Reading and writing a value both pass the variable's type as a string.
    /// </summary>
    Task<string> GetVariableValue(string VariableName, string VariableType, CancellationToken cancellationToken);
    Task<bool> SetVariableValue(string Name, string variableType, string Value, CancellationToken cancellationToken);
}
