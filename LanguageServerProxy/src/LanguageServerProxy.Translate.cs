/*
 * Turns decoded server replies into effects. Points of interest go to Self or the process's parent
 * as a tuple of image data, title and text, and shutdown replies need no work. Document-symbol
 * replies, read as untyped lists and dictionaries, are mapped field by field into
 * Application.Document.Symbol values, with each symbol read independently.
 */
using System.Collections.Immutable;
using FunctionalProgramming;
using LanguageServerProxy.Messages.Completion;
using LanguageServerProxy.Messages.Responses;
using LanguageServerProxy.LanguageServerProtocol;
using static FunctionalProgramming.Prelude;

namespace LanguageServerProxy;

partial class LanguageServerProxy
{
    /// <summary>
    /// Requires a process; the point of interest goes to Self, or to the process's parent when Self
    /// is absent, as a tuple of image data, title and text.
    /// </summary>
    private void HandlePoi(PointOfInterest poi)
    {
        _ = _languageServerProcess
            .ThrowIfNone()
            .Map(process => Self.IfNone(() => process.Parent.AsOption()))
            .Tap(actorReference => actorReference.Tell((poi.Img.Data, poi.Title, poi.Text)));
    }

    private Task HandleShutdown(object _) => Task.CompletedTask;

    private void HandleSymbolResponse(object result)
    {
        // Each symbol must carry every field read below except the optional containerName,
        // including additionalInformation, or it becomes None. A result that is not a list gives
        // None overall.
        result.AsOption()
            .Bind(Extensions.AsList)
            .Map(symbols => symbols.Select(symbol => from symbolObject in symbol.AsOption().Bind(Prelude.AsDictionary)
                                                     from name in symbolObject.TryGetValue("name").AsOption()
                                                     from kind in symbolObject.TryGetValue("kind").AsOption()
                                                     from location in symbolObject.TryGetValue("location").AsOption().Select(AsDictionary).FilterSome()
                                                     from uri in location.TryGetValue("uri").AsOption()
                                                     from range in location.TryGetValue("range").AsOption().Select(Prelude.AsDictionary).FilterSome()
                                                     from start in range.TryGetValue("start").AsOption().Map(Prelude.AsDictionary).FilterSome()
                                                     from end in range.TryGetValue("end").AsOption().Map(Prelude.AsDictionary).FilterSome()
                                                     from additionalInfo in symbolObject.TryGetValue("additionalInformation").AsOption()
                                                     let containerName = symbolObject.TryGetValue("containerName")
                                                     from startLine in start.TryGetValue("line").AsOption().Map(Extensions.AsUint)
                                                     from startCharacter in start.TryGetValue("character").AsOption().Map(Extensions.AsUint)
                                                     from endLine in end.TryGetValue("line").AsOption().Map(Extensions.AsUint)
                                                     from endCharacter in end.TryGetValue("character").AsOption().Map(Extensions.AsUint)
                                                     select new Application.Document.Symbol
                                                     {
                                                         // kind must be boxed as a long and the text fields
                                                         // must be strings; unboxing or casting any other
                                                         // type throws InvalidCastException.
                                                         Info = new Application.Document.Symbol.AdditionalInfo
                                                         {
                                                             Kind = (SymbolKind)(long)kind,
                                                             Name = (string)name
                                                         },
                                                         Location = new Application.Document.Symbol.SymbolLocationRange
                                                         { Start = (startLine, startCharacter), End = (endLine, endCharacter), Uri = (string)uri, ContainerName = (string?)containerName },
                                                         AdditionalInformation = (string)additionalInfo
                                                     }));
    }
}
