/*
 * The debug calls of a connection to the PLC, one JSON-RPC method each (see BaseDebugService).
 */
using PlcCommunicationLibrary.Public.ServiceDebug;

namespace PlcCommunicationLibrary.Domain.DebugSvc;

/// <summary>
/// BasePLCCommunicationSession builds the implementation with itself as the argument and exposes it
/// as BaseDebug, so these calls go through that connection.
/// </summary>
internal interface IBaseDebugService
{
    Task StartDebug(CancellationToken cancellationToken);
    /// <summary>
    /// FrameID is optional and defaults to -1. StopDebug and the optional-token calls let callers
    /// leave out the token, while StartDebug needs one.
    /// </summary>
    Task<IReadOnlyCollection<DebugVariable>> GetVariables(IReadOnlyCollection<string> AskingVariablesList, int FrameID = -1, CancellationToken cancellationToken = default);
    Task<ProcessInfo?> GetDebugProcessInfo(int FramesDeepMax, CancellationToken cancellationToken = default);
    Task StopDebug(CancellationToken cancellationToken = default);
    /// <summary>
    /// Both ways of setting a breakpoint return an int. ResetBreakPoint takes an int id.
    /// </summary>
    Task<int> SetBreakPointByPos(int LineNumber, string fullFileName, CancellationToken cancellationToken);
    Task<int> SetBreakPointByName(string EntryPoint, CancellationToken cancellationToken);
    Task<bool> ResetBreakPoint(int id, CancellationToken cancellationToken);
    Task DebugStep(DebugStep step, int ThreadNum, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<BreakPointLocation>> GetValidBreakPoints(string fullFileName, CancellationToken cancellationToken);
    /// <summary>
    /// Values move as raw bytes, with no typed conversion in this interface.
    /// </summary>
    Task<byte[]> GetOneVariableValue(string VarName, CancellationToken cancellationToken);
    Task<bool> SetOneVariableValue(string Name, byte[] Value, CancellationToken cancellationToken);
}
