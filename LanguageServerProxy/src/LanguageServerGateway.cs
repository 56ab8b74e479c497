/*
 * Turns editor requests about inline code fields into messages sent to a language-server agent,
 * and turns the callbacks on those messages into tasks the caller can await. Each public method
 * creates a TaskCompletionSource and sends one message. That message's success callback completes
 * the source and its failure callback faults it, so every returned task finishes only when the
 * server answers. Controls are keyed by a Guid generated in RegisterControl and reused by the
 * later calls. The channel-location completion path keys documents by a TextIdentifier and
 * remembers which ones it has opened, in a set that Reset empties. UpdateControl chains a close
 * and a reopen, and sends the reopen only from the close's success callback.
 */
using AgentModel.Contract;
using FunctionalProgramming;
using LanguageServerGateway.Contract;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.Commands;
using LanguageServerProxy.Messages.InlineDocument;
using LanguageServerProxy.Messages.Responses;
using LanguageServerProxy.Messages.Requests;
using LanguageServerProxy.Properties;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using static FunctionalProgramming.OptionExtensions;
using static FunctionalProgramming.Prelude;

namespace LanguageServerProxy;

/// <summary>
/// Keeps no record of the Guid-keyed documents it opens, so a caller must hold on to the Guid
/// returned by RegisterControl to change, query or close that control later.
/// </summary>
[MicroKernel.CoreService]
internal sealed class LanguageServerGateway : ILanguageServerGateway
{
    /// <summary>
    /// Sent as the language id in both ProgramOpenedV2 and OpenInlineDocumentCommand, so every
    /// document opened here carries the same id.
    /// </summary>
    private const string LanguageId = "st-inline";

    /// <summary>
    /// All server traffic goes through Send on this agent, and results are read from the callbacks
    /// set on each message.
    /// </summary>
    private readonly IAgent<ILanguageServerMessage> _languageServer;
    /// <summary>
    /// Holds the channel locations for which ProgramOpenedV2 has been sent. The channel-location
    /// GetCompletion reads it to choose between opening and updating, and adds a location only
    /// after sending the open. Guid-based methods never use it. A duplicate location is stored
    /// once, so ChannelLocation equality decides when two requests share a document.
    /// </summary>
    private readonly HashSet<ChannelLocation> _registerChannelLocations = new();

    /// <summary>
    /// Stores the agent without a null check, so a null agent fails only at the first Send.
    /// </summary>
    public LanguageServerGateway(IAgent<ILanguageServerMessage> languageServer)
    {
        _languageServer = languageServer;
    }

    /// <summary>
    /// Forgets every opened channel location, so the next completion request for each one sends
    /// ProgramOpenedV2 again instead of SourceCodeChangedV2. No close message is sent and
    /// Guid-keyed controls are not affected.
    /// </summary>
    public void Reset()
    {
        _registerChannelLocations.Clear();
    }

    /// <summary>
    /// Works in two phases. First it syncs the text: it sends SourceCodeChangedV2 when the location
    /// is already in the set, and otherwise sends ProgramOpenedV2 and then records the location.
    /// Then it sends RequestCompletionListV2, whose OnCompletionReceived callback completes a
    /// TaskCompletionSource. The returned task maps each received item through Translator.ToNew and
    /// stays pending until the server invokes that callback. Offset is a position in the whole
    /// text, while LineNumber is fixed at 0.
    /// </summary>
    public Task<ImmutableArray<CompletionItem>> GetCompletion(ChannelLocation channelLocation, string allInputText, uint position)
    {
        // Example: for text "abc" and position 1, GetCorrectOffsetWithLastCharacter gives (1,
        // 'a'), so Offset 1 and LastCharacterBeforeCaret 'a' are sent, while position 9 becomes
        // (3, 'c'). An exception from building or sending the request is routed through
        // MatchError into SetException on the same source, so it reaches the caller through the
        // returned task.
        return
            Some(new TextIdentifier(channelLocation.ComponentId, channelLocation.ComponentName, channelLocation.ChannelId))
                .IfElse(_ => _registerChannelLocations.Contains(channelLocation),
                        textIdentifier => Task
                                          .CompletedTask
                                          .Then(() => _languageServer.Send(new SourceCodeChangedV2 {
                                                                                                       Content    = allInputText,
                                                                                                       Identifier = textIdentifier
                                                                                                   })),
                        textIdentifier => Task
                                          .CompletedTask
                                          .Then(() => _languageServer.Send(new ProgramOpenedV2 {
                                                                                                   Content    = allInputText,
                                                                                                   Identifier = textIdentifier,
                                                                                                   LanguageId = LanguageId
                                                                                               }))
                                          .Then(() => _registerChannelLocations.Add(channelLocation))
                                          .Ignore())
                .Map(textIdentifier => (textIdentifier, new TaskCompletionSource<ImmutableArray<Messages.Completion.CompletionItem>>()))
                .Tap(tuple => TryCatch(() => Some(GetCorrectOffsetWithLastCharacter(position, allInputText))
                               .Tap(charInfo =>
                                        _languageServer.Send(new RequestCompletionListV2 {
                                                                                             Offset                    = charInfo.Item1,
                                                                                             LineNumber                = 0,
                                                                                             LastCharacterBeforeCaret  = charInfo.Item2,
                                                                                             Identifier                = tuple.textIdentifier,
                                                                                             OnCompletionReceived      = items => Some(items)
                                                                                                                                  .Tap(_ => tuple.Item2.SetResult(items))
                                                                                                                                  .Return()
                                                                                                                                  .Ignore()
                                                                                         })))
                           .MatchError(exception => Some(Unit.Default)
                                                    .Tap(_ => tuple.Item2.SetException(exception))
                                                    .Return()
                                                    .Ignore()))
                .Match(tuple => tuple.Item2.Task.Select(items => items.Select(Translator.ToNew).ToImmutableArray()),
                       () => { throw new InvalidOperationException(); });
    }

    /// <summary>
    /// Opens a new inline document under a Guid that is generated here, before any server contact.
    /// It returns that Guid only after the server reports success through OnSuccess; OnFailure
    /// faults the task with LS_LspNotResponding instead. Type comes from ToType, for example
    /// "INT(0..10)", and Kind comes from the channel's Mode via Translator.From. The other Guid
    /// methods all address the document by this value.
    /// </summary>
    public Task<Guid> RegisterControl(ChannelProperty channelProperty, string allInputText)
    {
        // Peek sends the command and passes the same source on, and the final Then returns the
        // source's task. The result therefore finishes when a callback fires, not when Send
        // returns.
        return Task
               .CompletedTask
               .Then(() => new TaskCompletionSource<Guid>())
               .Peek(tcs => Some(Guid.NewGuid())
                            .Tap(controlUId =>  _languageServer
                                                .Send(new OpenInlineDocumentCommand {
                                                                                        Content                = allInputText,
                                                                                        Identifier             = new InlineDocumentIdentifier
                                                                                                                 {
                                                                                                                     UniqueId = controlUId
                                                                                                                 },
                                                                                        LanguageId             = LanguageId,
                                                                                        InlineDocumentOptions  = new TextDocumentInlineOptions
                                                                                                                 {
                                                                                                                     Type = ToType(channelProperty),
                                                                                                                     Kind = Translator.From(channelProperty.Mode)
                                                                                                                 },
                                                                                        OnSuccess              = () => Task
                                                                                                                       .CompletedTask
                                                                                                                       .Then(() => tcs.SetResult(controlUId)),
                                                                                        OnFailure              = () => Task
                                                                                                                       .CompletedTask
                                                                                                                       .Then(() =>
                                                                                                                                {
                                                                                                                                    // Both callbacks target one source, and a
                                                                                                                                    // TaskCompletionSource completes only once, so the
                                                                                                                                    // first callback to run decides the outcome. A later
                                                                                                                                    // SetResult or SetException on that source throws.
                                                                                                                                    tcs.SetException(
                                                                                                                                        new InvalidOperationException(
                                                                                                                                            Resources
                                                                                                                                                .LS_LspNotResponding));
                                                                                                                                })
                                                                                    })))
               .Then(tcs => tcs.Task);
    }

    /// <summary>
    /// Closes the document for controlUId. The task completes on OnSuccess and faults with
    /// LSG_CloseDocumentFailed on OnFailure. The channel-location set is untouched, because Guid
    /// documents are never recorded there.
    /// </summary>
    public Task UnregisterControl(Guid controlUId)
    {
        // Uses the non-generic TaskCompletionSource because a close reports no value.
        return new TaskCompletionSource()
               .AsTask()
               .Peek(tcs => _languageServer
                            .Send(new CloseDocumentCommand {
                                                               Identifier = new InlineDocumentIdentifier
                                                                            {
                                                                                UniqueId = controlUId
                                                                            },
                                                               OnSuccess  = () => Task
                                                                                  .CompletedTask
                                                                                  .Then(() => tcs.SetResult()),
                                                               OnFailure  = () => Task
                                                                                  .CompletedTask
                                                                                  .Then(() =>
                                                                                            {
                                                                                                tcs.SetException(
                                                                                                    new InvalidOperationException(
                                                                                                        Resources
                                                                                                            .LSG_CloseDocumentFailed));
                                                                                            })
                                                           }))
              .Then(tcs => tcs.Task);
    }

    /// <summary>
    /// Sends the whole current text of the control as ChangeDocumentCommand, not a delta. The
    /// success reply's Highlights complete the source, and OnFailure faults it with
    /// LSG_ChangeDocumentFailed.
    /// </summary>
    public Task TextChanged(Guid controlUId, string allInputText)
    {
        // The source is typed as RedrawHighlight so it can hold result.Highlights, and its task is
        // returned through the method's non-generic Task signature.
        return new TaskCompletionSource<RedrawHighlight>()
               .AsTask()
               .Peek(tcs => _languageServer
                            .Send(new ChangeDocumentCommand {
                                                                Content    = allInputText,
                                                                Identifier = new InlineDocumentIdentifier
                                                                             {
                                                                                 UniqueId = controlUId
                                                                             },
                                                                OnSuccess  = result => Task
                                                                                       .CompletedTask
                                                                                       .Then(() => tcs.SetResult(result.Highlights)),
                                                                OnFailure  = () => Task
                                                                                   .CompletedTask
                                                                                   .Then(() =>
                                                                                             {
                                                                                                 tcs.SetException(
                                                                                                     new InvalidOperationException(
                                                                                                         Resources
                                                                                                             .LSG_ChangeDocumentFailed));
                                                                                             })
                                                            }))
                .Then(tcs => tcs.Task);
    }

    /// <summary>
    /// Asks for completions in a registered control. Unlike the channel-location overload, position
    /// is passed as Offset unchanged, with no clamping to the text and no character sent, and
    /// LineNumber stays 0.
    /// </summary>
    public Task<ImmutableArray<CompletionItem>> GetCompletion(Guid controlUId, uint position)
    {
        // On success the response is lifted into a task, each CompletionList entry is mapped with
        // Translator.ToNew, and the resulting array completes the source. OnFailureV2 faults it
        // with LSG_CompletionListRequestFailed.
        return new TaskCompletionSource<ImmutableArray<CompletionItem>>()
                .AsTask()
                .Peek(tcs => _languageServer
                             .Send(new CompletionListRequest
                                 {
                                     Identifier = new InlineDocumentIdentifier
                                                  {
                                                      UniqueId = controlUId
                                                  },
                                     LineNumber = 0,
                                     Offset     = position,
                                     OnSuccess  = response => response
                                                              .AsTask()
                                                              .Then(r => r.CompletionList.Select(Translator.ToNew).ToImmutableArray())
                                                              .Then(tcs.SetResult),
                                     OnFailureV2 = () => Task
                                                         .CompletedTask
                                                         .Then(() =>
                                                                  {
                                                                      tcs.SetException(
                                                                          new InvalidOperationException(
                                                                              Resources
                                                                                  .LSG_CompletionListRequestFailed));
                                                                  })
                                 }))
                .Then(tcs => tcs.Task);
    }

    /// <summary>
    /// Applies new text, Type and Kind to an existing control by closing its document and then
    /// reopening it under the same Guid, so callers keep using the id they already hold. The reopen
    /// is sent only from the close's OnSuccess, so the server receives it only after confirming the
    /// close.
    /// </summary>
    public Task UpdateControl(Guid controlUId, ChannelProperty channelProperty, string allInputText)
    {
        // The outer source is completed only by the reopen's callbacks or by the close's failure.
        // A successful close on its own leaves the task pending.
        return new TaskCompletionSource()
               .AsTask()
               .Peek(tcs => _languageServer
                            .Send(new CloseDocumentCommand {
                                                               Identifier = new InlineDocumentIdentifier
                                                                            {
                                                                                UniqueId = controlUId
                                                                            },
                                                               OnSuccess  = () => Task
                                                                                  .CompletedTask
                                                                                  .Then(() =>
                                                                                            _languageServer
                                                                                               .Send(new OpenInlineDocumentCommand
                                                                                                {
                                                                                                    Content                = allInputText,
                                                                                                    Identifier             = new InlineDocumentIdentifier
                                                                                                                             {
                                                                                                                                 UniqueId = controlUId
                                                                                                                             },
                                                                                                    LanguageId             = LanguageId,
                                                                                                    InlineDocumentOptions  = new TextDocumentInlineOptions
                                                                                                                             {
                                                                                                                                 Type = ToType(channelProperty),
                                                                                                                                 Kind = Translator.From(channelProperty.Mode)
                                                                                                                             },
                                                                                                    OnSuccess              = () => Task
                                                                                                                                   .CompletedTask
                                                                                                                                   .Then(() => tcs.SetResult()),
                                                                                                    OnFailure              = () => Task
                                                                                                                                   .CompletedTask
                                                                                                                                   .Then(() =>
                                                                                                                                            {
                                                                                                                                                // A failed reopen reports the same
                                                                                                                                                // LSG_CloseDocumentFailed message as a failed close,
                                                                                                                                                // and it is raised after the close has already
                                                                                                                                                // succeeded.
                                                                                                                                                tcs.SetException(
                                                                                                                                                    new InvalidOperationException(
                                                                                                                                                        Resources
                                                                                                                                                            .LSG_CloseDocumentFailed));
                                                                                                                                            })
                                                                                                })),
                                                               OnFailure  = () => Task
                                                                                  .CompletedTask
                                                                                  .Then(() =>
                                                                                            {
                                                                                                // When the close fails, the reopen is never sent,
                                                                                                // and the task faults at this point.
                                                                                                tcs.SetException(
                                                                                                    new InvalidOperationException(
                                                                                                        Resources
                                                                                                            .LSG_CloseDocumentFailed));
                                                                                            })
                                                           }))
              .Then(tcs => tcs.Task);
    }

    /// <summary>
    /// Requests a control's diagnostics. The task completes with every DiagnosticMessages entry
    /// mapped by Translator.From in reply order, and an empty reply gives an empty array.
    /// OnFailureV2 faults it with LSG_DiagnosticsRequestFailed.
    /// </summary>
    public Task<ImmutableArray<Diagnostic>> PullDiagnostic(Guid controlUId)
    {
        // ToArray creates a new array that nothing else references. Wrapping it with
        // ImmutableCollectionsMarshal.AsImmutableArray therefore avoids a second copy, and no
        // other holder can change the elements.
        return new TaskCompletionSource<ImmutableArray<Diagnostic>>()
              .AsTask()
              .Peek(tcs => _languageServer
                          .Send(new DiagnosticsRequest
                                {
                                    Identifier = new InlineDocumentIdentifier
                                    {
                                        UniqueId = controlUId
                                    },
                                    OnSuccess = response =>
                                                   Task
                                                       .CompletedTask
                                                       .Then(() =>
                                                                 tcs.SetResult(ImmutableCollectionsMarshal.AsImmutableArray(
                                                                                   response.DiagnosticMessages
                                                                                           .Select(Translator.From)
                                                                                           .ToArray()))),
                                    OnFailureV2 = () =>
                                                   Task
                                                       .CompletedTask
                                                       .Then(() =>
                                                                 tcs.SetException(
                                                                     new InvalidOperationException(
                                                                         Resources.LSG_DiagnosticsRequestFailed)))
                                }))
              .Then(tcs => tcs.Task);
    }

    /// <summary>
    /// Clamps a caret position into the text and pairs it with the character just before it, using
    /// '\0' when the clamped position is 0. For "abc", 0 gives (0, '\0'), 3 gives (3, 'c')
    /// and 10 gives (3, 'c'). An empty text gives (0, '\0') for any position.
    /// </summary>
    private static (uint, char) GetCorrectOffsetWithLastCharacter(uint position, string allInputText)
    {
        // The <= test runs first, so the (int) cast only sees values up to Length, which always
        // fit in int. The index runs only when the clamped position is above 0.
        return position <= allInputText.Length
                   ? (position, position == 0 ? '\0' : allInputText[(int)position - 1])
                   : ((uint)allInputText.Length, allInputText.Length == 0 ? '\0' : allInputText[allInputText.Length - 1]);
    }

    /// <summary>
    /// Builds the Type string for an inline document from the channel's TypeName. It appends a
    /// range in parentheses when Min or Max is set, and leaves a missing bound empty.
    /// </summary>
    private static string ToType(ChannelProperty channelProperty)
    {
        // With TypeName "INT": Min "0" and Max "100" give "INT(0..100)", Min "0" alone gives
        // "INT(0..)", Max "5" alone gives "INT(..5)", and with neither set the result is plain
        // "INT".
        return channelProperty.Min is not null || channelProperty.Max is not null
                   ? $"{channelProperty.TypeName}({channelProperty.Min ?? string.Empty}..{channelProperty.Max ?? string.Empty})"
                   : channelProperty.TypeName;
    }
}
