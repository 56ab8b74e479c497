/*
 * Relays debugger requests to the language server process held in _languageServerProcess, and each
 * handler needs that process to be present. Breakpoint locations are fetched per file and cached
 * in _possibleLocations. Setting breakpoints records each confirmed one in _breakpoints and its id
 * in _breakpointIds, which the online-variable handler reads later. Per-file and per-parameter
 * requests are sent concurrently, and a count-based trigger reports one combined result once every
 * request has answered. Step commands read the paused thread from _suspendedThread and build
 * suspension conditions from its top frame.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;
using LanguageServerProxy.LanguageServerProtocol;
using LanguageServerProxy.LanguageServerProtocol.OnlineMode;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using LanguageServerProxy.Messages.OnlineMode.Responses;

namespace LanguageServerProxy;

internal partial class LanguageServerProxy : BaseReplyAgent<ILanguageServerMessage>
{
    /// <summary>
    /// An empty parameter list does not contact the server and reports success with an empty
    /// breakpoint array.
    /// </summary>
    private Task Handle(SetBreakpointsCommand c)
    {
        // The trigger is sized to the parameter count. For example, with two parameters, each
        // successful set response adds one Breakpoint to the bag and signals, and the second
        // signal reports both breakpoints. A ConcurrentBag has no defined order, so the result
        // need not follow the request order. An error response calls SignalError, which is wired
        // to c.OnFailure. Each parameter first needs a location from FindPossibleLocationBy, whose
        // Type goes into the specification; a line without one calls SignalError too.
        return _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Where(_ => c.Parameters.IsEmpty.Not())
            .IfNone(
                () => c.OnSuccess(new SetBreakpointsResult
                {
                    Breakpoints = ImmutableArray<Breakpoint>.Empty
                }))
            .Map(process => (process, new ConcurrentBag<Breakpoint>()))
            .Map(tuple => (tuple.process, tuple.Item2, AgentModel.Trigger.CreateByCount(c.Parameters.Length,
                () => c.OnSuccess(new SetBreakpointsResult
                {
                    Breakpoints = [..tuple.Item2.ToArray()]
                }), c.OnFailure)))
            .Tap(tuple => tuple.Apply(async (process, breakpoints, trigger) =>
                await c.Parameters.ForEach(async parameter =>
                    await FindPossibleLocationBy(parameter)
                        .IfNone(trigger.SignalError)
                        .Map(location => new BreakpointSpecification
                        {
                            TextDocument = new TextDocumentIdentifier
                            {
                                Uri = _createFileUri(parameter.FileName)
                            },
                            Line = parameter.LineNumber,
                            Type = location.Type
                        })
                            .Tap(async specification =>
                                await SendRequest(process, "debug/breakpoint/set", new SetBreakpointParameters(c.SessionId)
                                {
                                    Specification = specification
                                }, HandleResponse(
                                    HandleSetBreakpointResult(breakpoints, specification, parameter,
                                        trigger.Signal),
                                    trigger.SignalError))))))
            .Ignore();
    }

    /// <summary>
    /// Builds the success callback for a single set request. It adds the Breakpoint with the
    /// server's id to the result bag, then records the parameter in _breakpoints and the id in
    /// _breakpointIds. Only after that does it signal the trigger, so when the last signal fires
    /// the final success, that success already includes this breakpoint.
    /// </summary>
    private Func<object?, Task> HandleSetBreakpointResult(ConcurrentBag<Breakpoint> breakpoints,
        BreakpointSpecification? specification,
        BreakpointParameters parameter, Func<Task> onSuccess)
    {
        return async obj => await Deserialize<SetBreakpointResponse>(obj)
            .ThrowIfNone<InvalidOperationException>()
            .Tap(response => breakpoints.Add(new Breakpoint
            {
                BreakpointId = response.BreakpointId,
                FileName = parameter.FileName,
                LineNumber = parameter.LineNumber,
                Offset = parameter.Offset
            }))
            .Tap(_ => _breakpoints = _breakpoints.Add(parameter))
            .Tap(response => _breakpointIds = _breakpointIds.Add(response.BreakpointId))
            .Tap(_ => onSuccess());
    }

    /// <summary>
    /// A request for an empty file list does not contact the server and reports success with no
    /// locations.
    /// </summary>
    private Task Handle(BreakpointLocationsRequest c)
    {
        // Sends one locations request per file name. The trigger fires once the number of
        // responses equals the file count. On success, the response flattens every file's
        // locations and tags each one with its file name through From. After that,
        // _possibleLocations is replaced with only this request's files, so locations cached by
        // earlier requests are dropped.
        return _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Where(_ => c.FileNames.IsEmpty.Not())
            .IfNone(
                () => c.OnSuccess(new BreakpointLocationsResponse
                {
                    Locations = ImmutableArray<Messages.OnlineMode.BreakpointLocation>.Empty
                }))
            .Map(process => (process, new ConcurrentDictionary<string, ImmutableArray<global::LanguageServerProxy.LanguageServerProtocol.OnlineMode.BreakpointLocation>>()))
            .Map(tuple => (tuple.process, tuple.Item2, AgentModel.Trigger.CreateByCount(c.FileNames.Length,
                () => c.OnSuccess(new BreakpointLocationsResponse
                {
                    Locations = [..tuple.Item2.SelectMany(p => p.Value.Select(location => Translator.From(location, p.Key)))]
                }).Then(() => _possibleLocations = tuple.Item2.ToDictionary()),
                () => c.OnFailure())))
            .Tap(tuple => tuple.Apply(async (process, locations, trigger) =>
                await c.FileNames.ForEach(async fileName => await SendRequest(process, "debug/textDocument/breakpointLocations",
                    new BreakpointLocationParameters(c.SessionId)
                    {
                        TextDocumentIdentifier = new TextDocumentIdentifier
                        {
                            Uri = _createFileUri(fileName)
                        }
                    }, HandleResponse(HandleBreakpointLocationResponse(locations, fileName,
                        trigger.Signal), trigger.SignalError)))))
            .Ignore();
    }

    /// <summary>
    /// Stores a file's locations under its file name. If the same file name is repeated, the later
    /// response overwrites the earlier entry, but each response still signals once, so the trigger
    /// count still matches the length of the name list.
    /// </summary>
    private static Func<object?, Task> HandleBreakpointLocationResponse(
        ConcurrentDictionary<string, ImmutableArray<global::LanguageServerProxy.LanguageServerProtocol.OnlineMode.BreakpointLocation>> locations,
        string fileName, Func<Task> onSuccess)
    {
        return async obj => await Deserialize<BreakpointLocationResponse>(obj)
            .ThrowIfNone<InvalidOperationException>()
            .Tap(result => locations[fileName] = result.Locations)
            .Tap(_ => onSuccess());
    }

    /// <summary>
    /// Steps into code on the thread taken from _suspendedThread. Execution pauses on a call or a
    /// leave inside the current top frame's range, or when it enters any listed program file. For
    /// example, with two program files the condition list holds three entries: the frame condition
    /// plus one Enter condition per file.
    /// </summary>
    private Task Handle(StepIntoCommand c)
    {
        return _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Map(process => (process, _suspendedThread.Unwrap()))
            .Tap(tuple => ExecuteDebuggerCommandBy(tuple.process, c.SessionId, tuple.Item2.ThreadId,
                ImmutableArray<SuspenseCondition>.Empty
                    .Add(new SuspenseCondition
                    {
                        Events =
                        [
                            SuspenseEvent.Call,
                            SuspenseEvent.Leave
                        ],
                        Identifier = tuple.Item2.TopFrame.Document,
                        Range = tuple.Item2.TopFrame.Range
                    })
                    .AddRange(c.ProgramFileNames.Select(fileName => new SuspenseCondition
                    {
                        Events = [SuspenseEvent.Enter],
                        Identifier = new TextDocumentIdentifier
                        {
                            Uri = _createFileUri(fileName)
                        }
                    })), c.OnSuccess, c.OnFailure))
            .Ignore();
    }

    /// <summary>
    /// Works like stepping into, except that the top-frame condition listens only for Leave. Calls
    /// made from the current range therefore pause only if they enter one of the listed program
    /// files.
    /// </summary>
    private Task Handle(StepOverCommand c)
    {
        return _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Map(process => (process, _suspendedThread.Unwrap()))
            .Tap(tuple => ExecuteDebuggerCommandBy(tuple.process, c.SessionId, tuple.Item2.ThreadId,
                ImmutableArray<SuspenseCondition>.Empty
                    .Add(new SuspenseCondition
                    {
                        Events =
                        [
                            SuspenseEvent.Leave
                        ],
                        Identifier = tuple.Item2.TopFrame.Document,
                        Range = tuple.Item2.TopFrame.Range
                    })
                    .AddRange(c.ProgramFileNames.Select(fileName => new SuspenseCondition
                    {
                        Events = [SuspenseEvent.Enter],
                        Identifier = new TextDocumentIdentifier
                        {
                            Uri = _createFileUri(fileName)
                        }
                    })), c.OnSuccess, c.OnFailure))
            .Ignore();
    }
}
