/*
 * Language services for the inline code fields of editor plug-ins: completion for a channel's
 * text, and registered controls whose text is kept open on the language server for completion and
 * diagnostics. Every task finishes when the server answers.
 */
using System.Collections.Immutable;

namespace LanguageServerGateway.Contract;

public interface ILanguageServerGateway
{
    void Reset();

    Task<ImmutableArray<CompletionItem>> GetCompletion(ChannelLocation channelLocation, string allInputText, uint position);

    Task<Guid> RegisterControl(ChannelProperty channelProperty, string allInputText);

    Task UnregisterControl(Guid controlUId);

    Task TextChanged(Guid controlUId, string allInputText);

    Task<ImmutableArray<CompletionItem>> GetCompletion(Guid controlUId, uint position);

    Task UpdateControl(Guid controlUId, ChannelProperty channelProperty, string allInputText);

    Task<ImmutableArray<Diagnostic>> PullDiagnostic(Guid controlUId);
}
