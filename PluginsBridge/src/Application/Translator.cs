/*
 * Maps the data of editor messages between their plug-in form (EditorModule.Messages) and their
 * bus form (PluginsBridge.Messages): breakpoints and components from the plug-ins, possible
 * breakpoints and document ranges to them. Field by field, nothing else.
 */
using System.Collections.Immutable;
using EditorBreakpoint = EditorModule.Messages.OnlineMode.Breakpoint;
using EditorComponent = EditorModule.Messages.Component;
using EditorDocumentPosition = EditorModule.Messages.OnlineMode.DocumentPosition;
using EditorDocumentRange = EditorModule.Messages.OnlineMode.DocumentRange;
using EditorPossibleBreakpoint = EditorModule.Messages.OnlineMode.PossibleBreakpoint;

namespace PluginsBridge.Application;

/// <summary>
/// Each method copies fields one for one and adds no checks or defaults, so a field added to either
/// message form must be mapped here by hand.
/// </summary>
internal static class Translator
{
    /// <summary>
    /// All five fields are copied, IsEnabled among them, so a breakpoint a plug-in has switched off
    /// keeps that state in its bus form.
    /// </summary>
    internal static PluginsBridge.Messages.Breakpoint From(EditorBreakpoint breakpoint) => new()
    {
        ComponentUId = breakpoint.ComponentUId,
        FileName = breakpoint.FileName,
        LineNumber = breakpoint.LineNumber,
        Offset = breakpoint.Offset,
        IsEnabled = breakpoint.IsEnabled
    };

    /// <summary>
    /// Only the id and the name cross over; the bus form of a component holds nothing else.
    /// </summary>
    internal static PluginsBridge.Messages.Component From(EditorComponent component) => new()
    {
        ComponentUId = component.ComponentUId,
        Name = component.Name
    };

    /// <summary>
    /// Ranges keep their order; each one goes through the DocumentRange overload below, and an
    /// empty Ranges gives an empty list on the editor side.
    /// </summary>
    internal static EditorPossibleBreakpoint To(PluginsBridge.Messages.PossibleBreakpoint possibleBreakpoint) => new()
    {
        ComponentUId = possibleBreakpoint.ComponentUId,
        FileName = possibleBreakpoint.FileName,
        Ranges = [.. possibleBreakpoint.Ranges.Select(To)]
    };

    internal static EditorDocumentRange To(PluginsBridge.Messages.DocumentRange range) => new()
    {
        Start = To(range.Start),
        End = To(range.End)
    };

    /// <summary>
    /// Line and Character are copied unchanged, so both forms must count positions from the same
    /// base.
    /// </summary>
    private static EditorDocumentPosition To(PluginsBridge.Messages.DocumentPosition position) => new()
    {
        Line = position.Line,
        Character = position.Character
    };
}
