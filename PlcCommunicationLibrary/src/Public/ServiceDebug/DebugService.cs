/*
 * Exposes debugging of a controller session as a thin facade. Each public method follows the
 * null-conditional chain Session, BasePLCCommunicationSession, BaseDebug, calls the matching
 * debug-layer method and hands back its task without awaiting it. If any link in the chain is
 * null, the method throws WrongSessionException instead of returning a task. The stepping commands
 * all funnel into one DebugStep call, differing only in the enum value and task id. Reading and
 * writing a single variable also convert between text and raw bytes, driven by a type name the
 * caller supplies.
 */
using System.Collections.Generic;
using System.Text;
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Domain.DebugSvc;
using PlcCommunicationLibrary.Public.Exceptions;

namespace PlcCommunicationLibrary.Public.ServiceDebug;

/// <summary>
/// Keeps no state beyond the session and re-reads the whole chain on every call, so a session
/// without a debug part fails at each call rather than at construction.
/// </summary>
internal sealed class DebugService : IDebugService
{
    /// <summary>
    /// Set once in the constructor; a null session is accepted here and shows up only as
    /// WrongSessionException on the first call.
    /// </summary>
    private PlcCommunicationSession Session { get; init; }

    public DebugService(PlcCommunicationSession _session)
    {
        Session = _session;
    }

    /// <summary>
    /// The method is not async, so the WrongSessionException reaches the caller as a direct throw
    /// rather than inside a returned task.
    /// </summary>
    public Task StartDebug(CancellationToken cancel)
    {
        Task? Do = Session?.BasePLCCommunicationSession?.BaseDebug?.StartDebug(cancel);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    public Task<ProcessInfo> GetDebugProcessInfo(int FramesDeepMax, CancellationToken cancellationToken = default)
    {
        Task<ProcessInfo?>? Do =
            Session?.BasePLCCommunicationSession?.BaseDebug?.GetDebugProcessInfo(FramesDeepMax, cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        // The inner task may complete with a null ProcessInfo; the null-forgiving operator hands
        // that result on unchanged under the non-nullable type.
        return Do!;
    }

    public Task StopDebug(CancellationToken token)
    {
        Task? Do = Session?.BasePLCCommunicationSession?.BaseDebug?.StopDebug(token);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    /// <summary>
    /// Line number and file name are forwarded as given, with no checks in this class, so invalid
    /// input is reported by the debug layer.
    /// </summary>
    public Task<int> SetBreakPointByPosition(int LineNumber, string fullFileName,
        CancellationToken cancellationToken = default)
    {
        Task<int>? Do = Session?.BasePLCCommunicationSession?.BaseDebug?.SetBreakPointByPos(LineNumber, fullFileName,
            cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }


    public Task<int> SetBreakPointByName(string NameOfEntry, CancellationToken cancellationToken = default)
    {
        Task<int>? Do =
            Session?.BasePLCCommunicationSession?.BaseDebug?.SetBreakPointByName(NameOfEntry, cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    /// <summary>
    /// The bool comes straight from the debug layer's result.
    /// </summary>
    public Task<bool> ResetBreakPoint(int id, CancellationToken cancellationToken = default)
    {
        Task<bool>? Do = Session?.BasePLCCommunicationSession?.BaseDebug?.ResetBreakPoint(id, cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    /// <summary>
    /// StepInto, StepOut, StepOver and Resume share the same DebugStep call and differ only in the
    /// DebugStep value; TaskID picks the controller task.
    /// </summary>
    public Task StepInto(int TaskID, CancellationToken cancellationToken = default)
    {
        Task? Do = Session?.BasePLCCommunicationSession?.BaseDebug?.DebugStep(DebugStep.dbg_StepInto, TaskID,
            cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    public Task StepOut(int TaskID, CancellationToken cancellationToken = default)
    {
        Task? Do = Session?.BasePLCCommunicationSession?.BaseDebug?.DebugStep(DebugStep.dbg_StepOut, TaskID,
            cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    public Task StepOver(int TaskID, CancellationToken cancellationToken = default)
    {
        Task? Do = Session?.BasePLCCommunicationSession?.BaseDebug?.DebugStep(DebugStep.dbg_StepOver, TaskID,
            cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    public Task Resume(int TaskID, CancellationToken cancellationToken = default)
    {
        Task? Do = Session?.BasePLCCommunicationSession?.BaseDebug?.DebugStep(DebugStep.dbg_Resume, TaskID,
            cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    /// <summary>
    /// Takes no task id from the caller and always sends -1 as the task argument.
    /// </summary>
    public Task Continue(CancellationToken cancellationToken = default)
    {
        Task? Do = Session?.BasePLCCommunicationSession?.BaseDebug?.DebugStep(DebugStep.dbg_Continue, -1,
            cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    public Task<IReadOnlyCollection<BreakPointLocation>> GetValidBreakPoints(string fileName,
        CancellationToken cancellationToken = default)
    {
        Task<IReadOnlyCollection<BreakPointLocation>>? Do =
            Session?.BasePLCCommunicationSession?.BaseDebug?.GetValidBreakPoints(fileName, cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    /// <summary>
    /// FrameID defaults to -1 when the caller picks no frame, and is forwarded as is.
    /// </summary>
    public Task<IReadOnlyCollection<DebugVariable>> GetVariables(
        IReadOnlyCollection<string> AskingVariablesList, int FrameID = -1, CancellationToken cancellationToken = default)
    {
        Task<IReadOnlyCollection<DebugVariable>>?
            Do = Session?.BasePLCCommunicationSession?.BaseDebug?.GetVariables(AskingVariablesList, FrameID,
                cancellationToken);
        if (Do is null)
        {
            throw new WrongSessionException();
        }

        return Do;
    }

    /// <summary>
    /// Being async, both the missing-session exception and any decoding exception arrive through
    /// the returned task, not as a direct throw.
    /// </summary>
    public async Task<string> GetVariableValue(string VariableName, string VariableType, CancellationToken cancellationToken)
    {
        Task<byte[]>? BresponseTask =
            Session?.BasePLCCommunicationSession?.BaseDebug?.GetOneVariableValue(VariableName, cancellationToken);
        if (BresponseTask is null)
        {
            throw new WrongSessionException();
        }

        // The bytes arrive untyped; only the caller-supplied type name decides how they are
        // decoded.
        return BinToString(await BresponseTask, VariableType);
    }

    public async Task<bool> SetVariableValue(string Name, string variableType, string Value,
        CancellationToken cancellationToken)
    {
        // Conversion runs before the session check, so an unparsable value or an unknown type
        // throws even when the session is missing.
        byte[] BSend = StringToBin(Value, variableType);
        Task<bool>? Response =
            Session?.BasePLCCommunicationSession?.BaseDebug?.SetOneVariableValue(Name, BSend, cancellationToken);
        if (Response is null)
        {
            throw new WrongSessionException();
        }

        return await Response;
    }

    /// <summary>
    /// Decodes through BitConverter in host byte order; for example "word" with bytes 0x34,0x12
    /// gives 4660 on a little-endian host. Only the listed bool and integer names are decoded; any
    /// other name, including the date and time names StringToBin accepts, returns "??" rather than
    /// throwing.
    /// </summary>
    private static string BinToString(byte[] BinData, string BinType)
    {
        // Lower-casing lets "INT" and "int" select the same case.
        switch (BinType.ToLowerInvariant())
        {
            case "bool":
                // For these fixed-size types a payload of the wrong size throws a plain Exception
                // instead of being decoded.
                if (BinData.Length != 1) throw new Exception("Wrong length");
                // Only a zero byte reads as false; any other value, such as 0x02, reads as true.
                return BinData[0] == 0 ? "false" : "true";
            case "byte":
            case "usint":
                if (BinData.Length != 1) throw new Exception("Wrong length");
                return Convert.ToString(BinData[0])!;
            case "sint":
                if (BinData.Length != 1) throw new Exception("Wrong length");
                // The unchecked cast keeps the bit pattern, so 0xFF decodes as -1.
                return Convert.ToString(unchecked((sbyte)BinData[0]))!;
            case "uint":
            case "word":
                if (BinData.Length != 2) throw new Exception("Wrong length");
                return Convert.ToString(BitConverter.ToUInt16(BinData, 0))!;
            case "int":
                return Convert.ToString(BitConverter.ToInt16(BinData, 0))!;
            case "dint":
                return Convert.ToString(BitConverter.ToInt32(BinData, 0))!;
            case "udint":
            case "dword":
                return Convert.ToString(BitConverter.ToUInt32(BinData, 0))!;
            default:
                return "??";
        }
    }

    /// <summary>
    /// Every case parses with TryParse and leaves response null on failure; the final null check
    /// turns both a failed parse and an unknown type name into the same Exception. The integer
    /// types parse the ASCII bytes of the text through the UTF-8 span overloads, so ranges are
    /// enforced: "300" as "byte" fails, while "-1" as "sint" gives 0xFF.
    /// </summary>
    private static byte[] StringToBin(string StringData, string BinType)
    {
        bool result;
        byte[]? response = null;
        bool boutput1;
        byte boutput;
        sbyte soutput;
        ushort ushortoutput;
        short shortoutput;
        TimeOnly Todoutput;
        TimeOnly Timeoutput;
        DateOnly Dateoutput;
        DateTime DTandToutput;
        uint uintoutput;
        int intoutput;
        // Lower-casing makes the type names below case-insensitive.
        switch (BinType.ToLower())
        {
            case "bool":
                // bool.TryParse accepts "true" or "false" in any letter case; other text such as
                // "1" fails.
                result = bool.TryParse(StringData, out boutput1);
                if (!result) break;
                // Convert.ToByte maps true to 1 and false to 0, the encoding BinToString reads
                // back.
                response = [Convert.ToByte(boutput1)];
                break;
            case "byte":
            case "usint":
                result = byte.TryParse(Encoding.ASCII.GetBytes(StringData).AsSpan(), out boutput);
                if (!result) break;
                response = [boutput];
                break;
            case "sint":
                result = sbyte.TryParse(Encoding.ASCII.GetBytes(StringData).AsSpan(), out soutput);
                if (!result) break;
                // Reinterprets the signed value's bits, mirroring the sint decoding in
                // BinToString.
                response = [unchecked((byte)soutput)];
                break;
            case "uint":
            case "word":
                result = ushort.TryParse(Encoding.ASCII.GetBytes(StringData).AsSpan(), out ushortoutput);
                if (!result) break;
                // Two bytes in host order, the layout BinToString reads for uint and word.
                response = BitConverter.GetBytes(ushortoutput);
                break;
            case "int":
                result = short.TryParse(Encoding.ASCII.GetBytes(StringData).AsSpan(), out shortoutput);
                if (!result) break;
                response = BitConverter.GetBytes(shortoutput);
                break;
            case "time":
                result = TimeOnly.TryParse(StringData, out Timeoutput);
                if (!result) break;
                // The parsed time is placed on today's local date and sent as the 8-byte
                // DateTime.ToBinary value, which encodes the ticks together with the Kind; time
                // and tod produce the same encoding.
                DateTime timetoReturn = DateTime.Today.Add(Timeoutput.ToTimeSpan());
                response = BitConverter.GetBytes(timetoReturn.ToBinary());
                break;
            case "tod":
            case "time_of_day":
                result = TimeOnly.TryParse(StringData, out Todoutput);
                if (!result) break;
                timetoReturn = DateTime.Today.Add(Todoutput.ToTimeSpan());
                response = BitConverter.GetBytes(timetoReturn.ToBinary());
                break;
            case "date":
                result = DateOnly.TryParse(StringData, out Dateoutput);
                if (!result) break;

                // The date is sent at midnight, built with Kind Unspecified, as the same 8-byte
                // ToBinary form.
                TimeOnly timeOfThatDay = TimeOnly.FromTimeSpan(TimeSpan.Zero);
                response = BitConverter.GetBytes(Dateoutput.ToDateTime(timeOfThatDay).ToBinary());
                break;
            case "dt":
            case "date_and_time":
                // DateTime.TryParse follows the current culture's date formats.
                result = DateTime.TryParse(StringData, out DTandToutput);
                if (!result) break;
                response = BitConverter.GetBytes(DTandToutput.ToBinary());
                break;
            case "udint":
            case "dword":
                result = uint.TryParse(Encoding.ASCII.GetBytes(StringData).AsSpan(), out uintoutput);
                if (!result) break;
                // Four bytes in host order.
                response = BitConverter.GetBytes(uintoutput);
                break;
            case "dint":
                result = int.TryParse(Encoding.ASCII.GetBytes(StringData).AsSpan(), out intoutput);
                if (result) response = BitConverter.GetBytes(intoutput);
                break;
        }

        // "Unkn" covers both an unrecognized type name and text that failed to parse, since both
        // leave response null.
        return response ?? throw new Exception("Unkn");
    }
}
