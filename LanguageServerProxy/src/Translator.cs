/*
 * Converts language-server completion items, diagnostics, watched values, breakpoint locations and
 * inline-document options into the editor's message types, and some of those messages on into
 * gateway contract types. Public entry points build the outer record, and private overloads
 * convert each enum, range, position and text edit inside it. Enum mappings are exhaustive
 * switches: a null input passes through as null where the parameter is nullable, and any unlisted
 * value throws NotSupportedException. Because of this, one unknown kind, tag or severity fails the
 * whole conversion of its item. The class holds no state, so calls can happen in any order.
 */
namespace LanguageServerProxy;

using System.Collections.Immutable;
using System.Runtime.InteropServices;
using Properties;

using CompletionItemKindMessage = Messages.Completion.CompletionItemKind;
using CompletionItemTagMessage = Messages.Completion.CompletionItemTag;
using InsertTextFormatMessage = Messages.Completion.InsertTextFormat;
using CompletionItemKindLsp = LanguageServerProtocol.CompletionItemKind;
using CompletionItemTagLsp = LanguageServerProtocol.CompletionItemTag;
using InsertTextFormatLsp = LanguageServerProtocol.InsertTextFormat;
using CompletionItemMessage = Messages.Completion.CompletionItem;
using CompletionItemLsp = LanguageServerProtocol.CompletionItem;
using TextEditMessage = Messages.Completion.TextEdit;
using InsertTextModeMessage = Messages.Completion.InsertTextMode;
using TextEditLsp = LanguageServerProtocol.TextEdit;
using InsertTextModeLsp = LanguageServerProtocol.InsertTextMode;
using TextEditV2 = Messages.Completion.TextEditV2;
using VariableItemMessage = Messages.OnlineMode.VariableItem;
using ValueItemLsp = LanguageServerProtocol.OnlineMode.ValueItem;
using VariableIdentifierMessage = Messages.OnlineMode.VariableIdentifier;
using ValueIdentifierLsp = LanguageServerProtocol.OnlineMode.ValueIdentifier;
using ProjectParameterMessage = Messages.OnlineMode.ProjectParameter;
using DiagnosticLsp = LanguageServerProtocol.Diagnostic.Diagnostic;
using DiagnosticMessage = Messages.Diagnostics.DiagnosticMessage;
using DiagnosticSeverityLsp = LanguageServerProtocol.Diagnostic.DiagnosticSeverity;
using RangeLsp = LanguageServerProtocol.Range;
using RangeMessage = Messages.Range;
using DiagnosticMessageSeverityMessage = Messages.Diagnostics.DiagnosticMessageSeverity;
using BreakpointLocationMessage = Messages.OnlineMode.BreakpointLocation;
using BreakpointLocationLsp = LanguageServerProtocol.OnlineMode.BreakpointLocation;
using Gateway = global::LanguageServerGateway.Contract;

/// <summary>
/// Stateless set of overloads. The argument type alone picks which conversion runs, so a From or
/// ToNew call inside another method binds to whichever overload matches its argument's static type.
/// </summary>
internal static class Translator
{
    /// <summary>
    /// A text edit is converted twice, into the legacy TextEdit field and into TextEditV2, and
    /// additional edits are converted the same way. The legacy form is null when the edit has no
    /// Range, but the V2 form is null only when the edit itself is null. Tags are converted only
    /// when the array is non-default. AsImmutableArray wraps the fresh array from ToArray, and an
    /// unknown tag throws during Select. The icon comes from the language-server kind, not from the
    /// converted message kind.
    /// </summary>
    internal static CompletionItemMessage From(CompletionItemLsp item)
    {
        return new CompletionItemMessage(
            item.Label,
            item.LabelDetails?.Detail,
            item.LabelDetails?.Description,
            From(item.Kind),
            item.Tags is { IsDefault: false } ? ImmutableCollectionsMarshal.AsImmutableArray(item.Tags.Select(From).ToArray()) : ImmutableArray<CompletionItemTagMessage>.Empty,
            item.Detail,
            item.Documentation,
            item.Preselect,
            item.InsertText,
            From(item.InsertTextFormat),
            From(item.InsertTextMode),
            ToNullable(item.TextEdit),
            item.AdditionalTextEdits?.Select(To).ToImmutableArray(),
            item.CommitCharacters,
            item.SortText,
            item.FilterText,
            ToV2Nullable(item.TextEdit),
            item.AdditionalTextEdits?.Select(ToV2).ToImmutableArray(),
            ToImageSource(item.Kind));
    }

    /// <summary>
    /// Only the label fields, image, details, documentation, preselect, insert text and the V2 edit
    /// reach the gateway. A null LabelDescription becomes an empty string, while the other nullable
    /// fields stay null. The legacy edit, kind, tags, sort text and filter text are dropped here.
    /// </summary>
    internal static Gateway.CompletionItem ToNew(CompletionItemMessage item)
        => new(item.Label,
            item.LabelDescription ?? string.Empty,
            item.ImageSource,
            item.LabelDetail,
            item.Detail,
            item.Documentation,
            item.Preselect,
            item.InsertText,
            ToNew(item.TextEditV2));

    /// <summary>
    /// Children, Writable and Readable are reduced to presence flags: any non-null value becomes
    /// true, whatever it contains.
    /// </summary>
    internal static VariableItemMessage From(ValueItemLsp item)
        => new(
            From(item.ValueIdentifier),
            item.Hash,
            item.Label,
            item.Detail,
            item.Children is not null,
            item.Writable is not null,
            item.Readable is not null,
            item.Value,
            item.FixValue);

    /// <summary>
    /// Range is read without a null check. A null Severity reaches the severity switch, which maps
    /// it to Error.
    /// </summary>
    internal static DiagnosticMessage From(DiagnosticLsp d)
    {
        return new DiagnosticMessage
        {
            Range = new RangeMessage(From(d.Range.Start), From(d.Range.End)),
            Severity = From(d.Severity),
            Message = d.Message
        };
    }

    /// <summary>
    /// Same shape as the overload above, but it produces the response-side diagnostic type through
    /// ToNew, which applies the same four-way severity rule.
    /// </summary>
    internal static Messages.Responses.Diagnostics.DiagnosticMessage ToNew(DiagnosticLsp d)
    {
        return new Messages.Responses.Diagnostics.DiagnosticMessage
        {
            Range = new RangeMessage(From(d.Range.Start), From(d.Range.End)),
            Severity = ToNew(d.Severity),
            Message = d.Message
        };
    }

    /// <summary>
    /// The nullable Range overload returns null only for a null input. In that case .Value throws
    /// InvalidOperationException, so the caller must supply a location that has a Range.
    /// </summary>
    internal static BreakpointLocationMessage From(BreakpointLocationLsp location, string fileName)
    {
        return new BreakpointLocationMessage
        {
            Range = From(location.Range)!.Value,
            FileName = fileName
        };
    }

    /// <summary>
    /// Kind is written as its enum name in lower case, for example Variables becomes "variables"
    /// and TestCase becomes "testcase". A null Kind stays null.
    /// </summary>
    internal static LanguageServerProtocol.PseudoDocument.TextDocumentInlineOptions From(Messages.InlineDocument.TextDocumentInlineOptions options)
    {
        return new LanguageServerProtocol.PseudoDocument.TextDocumentInlineOptions
        {
            Type = options.Type,
            Name = options.Name,
            Kind = options.Kind?.ToString().ToLowerInvariant(),
        };

    }

    /// <summary>
    /// A null mode means no inline kind and returns null. Any channel mode beyond these three
    /// throws instead of being ignored.
    /// </summary>
    internal static Messages.InlineDocument.TextDocumentInlineKind? From(Gateway.ChannelMode? mode)
    {
        return mode switch
        {
            Gateway.ChannelMode.Variables => Messages.InlineDocument.TextDocumentInlineKind.Variables,
            Gateway.ChannelMode.TestCase => Messages.InlineDocument.TextDocumentInlineKind.TestCase,
            Gateway.ChannelMode.Breakpoints => Messages.InlineDocument.TextDocumentInlineKind.Breakpoints,
            null => null,
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Only the message text and severity carry over to the gateway diagnostic; the range is not
    /// copied.
    /// </summary>
    internal static Gateway.Diagnostic From(Messages.Responses.Diagnostics.DiagnosticMessage message) =>
        new Gateway.Diagnostic
        {
            Message = message.Message,
            Severity = From(message.Severity)
        };

    /// <summary>
    /// Unlike the Bus overload below, this one accepts a null range and propagates it as null.
    /// </summary>
    internal static Messages.Range? From(RangeLsp? range)
    {
        return range is null ? null : new RangeMessage(From(range.Start), From(range.End));
    }

    /// <summary>
    /// Builds the Bus message range from the same protocol range. The input must not be null,
    /// because Start and End are read directly.
    /// </summary>
    internal static Bus.Messages.Range To(RangeLsp range) => new(To(range.Start), To(range.End));

    /// <summary>
    /// Copies the line and character unchanged, with no shift between zero-based and one-based
    /// numbering.
    /// </summary>
    private static Bus.Messages.Position To(LanguageServerProtocol.Position position) =>
        new(position.Line, position.Character);

    /// <summary>
    /// Maps the response severity to the gateway severity one-to-one; anything outside the four
    /// known values throws.
    /// </summary>
    private static Gateway.DiagnosticSeverity From(Messages.Responses.Diagnostics.DiagnosticMessageSeverity severity) =>
        severity switch
        {
            Messages.Responses.Diagnostics.DiagnosticMessageSeverity.Error => Gateway.DiagnosticSeverity.Error,
            Messages.Responses.Diagnostics.DiagnosticMessageSeverity.Warning => Gateway.DiagnosticSeverity.Warning,
            Messages.Responses.Diagnostics.DiagnosticMessageSeverity.Information => Gateway.DiagnosticSeverity.Information,
            Messages.Responses.Diagnostics.DiagnosticMessageSeverity.Hint => Gateway.DiagnosticSeverity.Hint,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// Several kinds share one icon; for example Method, Constructor, Snippet and Operator all use
    /// the construction image. The eight kinds listed with null are known but have no icon. Only a
    /// value outside the enum throws.
    /// </summary>
    private static string? ToImageSource(CompletionItemKindLsp? kind)
        => kind switch
        {
            CompletionItemKindLsp.Text => Resources.CompletionItemKind_Construction,
            CompletionItemKindLsp.Method => Resources.CompletionItemKind_Construction,
            CompletionItemKindLsp.Function => Resources.CompletionItemKind_Program,
            CompletionItemKindLsp.Constructor => Resources.CompletionItemKind_Construction,
            CompletionItemKindLsp.Field => Resources.CompletionItemKind_FieldStruct,
            CompletionItemKindLsp.Variable => Resources.CompletionItemKind_Variable,
            CompletionItemKindLsp.Class => Resources.CompletionItemKind_Type,
            CompletionItemKindLsp.Interface => Resources.CompletionItemKind_Type,
            CompletionItemKindLsp.Property => Resources.CompletionItemKind_FieldStruct,
            CompletionItemKindLsp.Value => Resources.CompletionItemKind_Variable,
            CompletionItemKindLsp.Enum => Resources.CompletionItemKind_Enum,
            CompletionItemKindLsp.Keyword => Resources.CompletionItemKind_Keywords,
            CompletionItemKindLsp.Snippet => Resources.CompletionItemKind_Construction,
            CompletionItemKindLsp.EnumMember => Resources.CompletionItemKind_EnumMember,
            CompletionItemKindLsp.Struct => Resources.CompletionItemKind_Type,
            CompletionItemKindLsp.Operator => Resources.CompletionItemKind_Construction,
            CompletionItemKindLsp.TypeParameter => Resources.CompletionItemKind_FieldStruct,
            CompletionItemKindLsp.Module => null,
            CompletionItemKindLsp.Unit => null,
            CompletionItemKindLsp.Color => null,
            CompletionItemKindLsp.File => null,
            CompletionItemKindLsp.Reference => null,
            CompletionItemKindLsp.Folder => null,
            CompletionItemKindLsp.Constant => null,
            CompletionItemKindLsp.Event => null,
            null => null,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// One-to-one by name for every protocol kind. A null kind gives a null message kind, so items
    /// without a kind remain valid.
    /// </summary>
    private static CompletionItemKindMessage? From(CompletionItemKindLsp? kind)
        => kind switch
        {
            CompletionItemKindLsp.Text => CompletionItemKindMessage.Text,
            CompletionItemKindLsp.Method => CompletionItemKindMessage.Method,
            CompletionItemKindLsp.Function => CompletionItemKindMessage.Function,
            CompletionItemKindLsp.Constructor => CompletionItemKindMessage.Constructor,
            CompletionItemKindLsp.Field => CompletionItemKindMessage.Field,
            CompletionItemKindLsp.Variable => CompletionItemKindMessage.Variable,
            CompletionItemKindLsp.Class => CompletionItemKindMessage.Class,
            CompletionItemKindLsp.Interface => CompletionItemKindMessage.Interface,
            CompletionItemKindLsp.Module => CompletionItemKindMessage.Module,
            CompletionItemKindLsp.Property => CompletionItemKindMessage.Property,
            CompletionItemKindLsp.Unit => CompletionItemKindMessage.Unit,
            CompletionItemKindLsp.Value => CompletionItemKindMessage.Value,
            CompletionItemKindLsp.Enum => CompletionItemKindMessage.Enum,
            CompletionItemKindLsp.Keyword => CompletionItemKindMessage.Keyword,
            CompletionItemKindLsp.Snippet => CompletionItemKindMessage.Snippet,
            CompletionItemKindLsp.Color => CompletionItemKindMessage.Color,
            CompletionItemKindLsp.File => CompletionItemKindMessage.File,
            CompletionItemKindLsp.Reference => CompletionItemKindMessage.Reference,
            CompletionItemKindLsp.Folder => CompletionItemKindMessage.Folder,
            CompletionItemKindLsp.EnumMember => CompletionItemKindMessage.EnumMember,
            CompletionItemKindLsp.Constant => CompletionItemKindMessage.Constant,
            CompletionItemKindLsp.Struct => CompletionItemKindMessage.Struct,
            CompletionItemKindLsp.Event => CompletionItemKindMessage.Event,
            CompletionItemKindLsp.Operator => CompletionItemKindMessage.Operator,
            CompletionItemKindLsp.TypeParameter => CompletionItemKindMessage.TypeParameter,
            null => null,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// Deprecated is the only tag accepted. Any other tag value throws, and that aborts the
    /// conversion of the whole completion item.
    /// </summary>
    private static CompletionItemTagMessage From(CompletionItemTagLsp tag)
        => tag switch
        {
            CompletionItemTagLsp.Deprecated => CompletionItemTagMessage.Deprecated,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// Maps the insert format by name; a missing format stays null instead of defaulting to plain
    /// text.
    /// </summary>
    private static InsertTextFormatMessage? From(InsertTextFormatLsp? format)
        => format switch
        {
            InsertTextFormatLsp.PlainText => InsertTextFormatMessage.PlainText,
            InsertTextFormatLsp.Snippet => InsertTextFormatMessage.Snippet,
            null => null,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// Maps the insert mode by name; a missing mode stays null.
    /// </summary>
    private static InsertTextModeMessage? From(InsertTextModeLsp? mode)
        => mode switch
        {
            InsertTextModeLsp.AsIs => InsertTextModeMessage.AsIs,
            InsertTextModeLsp.AdjustIndentation => InsertTextModeMessage.AdjustIndentation,
            null => null,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// The parameter is nullable, and a diagnostic without a severity gets Error as its default.
    /// </summary>
    private static DiagnosticMessageSeverityMessage From(DiagnosticSeverityLsp? ds)
        => ds switch
        {
            DiagnosticSeverityLsp.Error => DiagnosticMessageSeverityMessage.Error,
            DiagnosticSeverityLsp.Warning => DiagnosticMessageSeverityMessage.Warning,
            DiagnosticSeverityLsp.Information => DiagnosticMessageSeverityMessage.Information,
            DiagnosticSeverityLsp.Hint => DiagnosticMessageSeverityMessage.Hint,
            null => DiagnosticMessageSeverityMessage.Error,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// Has the same arms and the same null default as the overload above, with the response-side
    /// severity enum as the target.
    /// </summary>
    private static Messages.Responses.Diagnostics.DiagnosticMessageSeverity ToNew(DiagnosticSeverityLsp? ds)
        => ds switch
        {
            DiagnosticSeverityLsp.Error => Messages.Responses.Diagnostics.DiagnosticMessageSeverity.Error,
            DiagnosticSeverityLsp.Warning => Messages.Responses.Diagnostics.DiagnosticMessageSeverity.Warning,
            DiagnosticSeverityLsp.Information => Messages.Responses.Diagnostics.DiagnosticMessageSeverity.Information,
            DiagnosticSeverityLsp.Hint => Messages.Responses.Diagnostics.DiagnosticMessageSeverity.Hint,
            null => Messages.Responses.Diagnostics.DiagnosticMessageSeverity.Error,
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// The arguments run start line, end line, start character, end character. For example, range
    /// (2,5)-(3,1) is passed as 2, 3, 5, 1. Range must be non-null here.
    /// </summary>
    private static TextEditMessage To(TextEditLsp textEdit) => new(
        textEdit.Range.Start.Line,
        textEdit.Range.End.Line,
        textEdit.Range.Start.Character,
        textEdit.Range.End.Character,
        textEdit.NewText);

    /// <summary>
    /// Returns null for a missing edit and also for an edit whose Range is null. Such an edit may
    /// carry only insert or replace ranges, which survive only in the V2 form.
    /// </summary>
    private static TextEditMessage? ToNullable(TextEditLsp? textEdit)
    {
        return textEdit?.Range is null ? null : To(textEdit);
    }

    /// <summary>
    /// Keeps all three ranges, and each one independently null, so insert-and-replace edits keep
    /// both ranges.
    /// </summary>
    private static TextEditV2 ToV2(TextEditLsp textEdit)
        => new(textEdit.NewText, From(textEdit.Range), From(textEdit.InsertRange), From(textEdit.ReplaceRange));

    /// <summary>
    /// Null-propagating wrapper around ToV2; a present edit with no Range still yields a V2 edit.
    /// </summary>
    private static TextEditV2? ToV2Nullable(TextEditLsp? textEdit)
    {
        return textEdit is null ? null : ToV2(textEdit);
    }

    /// <summary>
    /// Copies line and character as they are into the message position.
    /// </summary>
    private static Messages.Position From(LanguageServerProtocol.Position position)
        => new Messages.Position(position.Line, position.Character);

    /// <summary>
    /// Builds a protocol position with the same line and character, the reverse of the overload
    /// above.
    /// </summary>
    private static LanguageServerProtocol.Position To(Messages.Position position)
        => new()
        {
            Line = position.Line,
            Character = position.Character
        };

    /// <summary>
    /// Passes the three ranges through one by one; a null edit gives null, and each null range
    /// stays null.
    /// </summary>
    private static Gateway.TextEdit? ToNew(TextEditV2? textEdit)
        => textEdit is { } v2
            ? new Gateway.TextEdit(v2.NewText, ToNew(v2.Range), ToNew(v2.InsertRange), ToNew(v2.ReplaceRange))
            : null;

    /// <summary>
    /// Pattern-matches the nullable range so that a missing range becomes a null gateway range
    /// instead of throwing.
    /// </summary>
    private static Gateway.Range? ToNew(Messages.Range? range) =>
        range is { } r ? new Gateway.Range(ToNew(r.Start), ToNew(r.End)) : null;

    /// <summary>
    /// Copies line and character into the gateway position with no offset.
    /// </summary>
    private static Gateway.Position ToNew(Messages.Position position) =>
        new Gateway.Position(position.Line, position.Character);

    /// <summary>
    /// Only the document URI and range are taken from the identifier; the last two constructor
    /// arguments are always null.
    /// </summary>
    private static VariableIdentifierMessage From(ValueIdentifierLsp valueIdentifier)
        => new VariableIdentifierMessage(
            valueIdentifier.TextDocumentIdentifier.Uri,
            From(valueIdentifier.Range),
            null,
            (ProjectParameterMessage?)null);
}
