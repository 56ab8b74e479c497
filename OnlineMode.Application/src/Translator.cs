/*
 * Static conversions between the range and position shapes used by the language-server messages,
 * the bus messages and the domain, plus one mapping of a language-server breakpoint into a session
 * breakpoint. Each range is converted by converting its start and end positions with the matching
 * private overload.
 */
using System;
using PluginsBridge.Messages;
using DomainPosition = OnlineMode.Application.BoundaryObjects.Position;
using DomainRange = OnlineMode.Application.BoundaryObjects.Range;
using MessagingPosition = LanguageServerProxy.Bus.Messages.Position;
using MessagingRange = LanguageServerProxy.Bus.Messages.Range;
using PluginPosition = LanguageServerProxy.Messages.Position;
using PluginRange = LanguageServerProxy.Messages.Range;
namespace OnlineMode.Application
{
    internal class Translator
    {
        internal static Domain.Session.Breakpoint From(Guid componentUId,
            LanguageServerProxy.Messages.OnlineMode.Breakpoint breakpoint)
        {
            // The caller supplies the component id, since the incoming breakpoint carries only the
            // file name, line number and offset.
            return new Domain.Session.Breakpoint(componentUId,
                breakpoint.FileName,
                breakpoint.LineNumber,
                breakpoint.Offset);
        }
        internal static DocumentRange To(PluginRange range)
        {
            return new DocumentRange(To(range.Start),
                To(range.End));
        }
        internal static DocumentRange To(DomainRange range)
        {
            return new DocumentRange(To(range.Start),
                To(range.End));
        }
        internal static DomainRange From(MessagingRange range)
        {
            return new DomainRange(From(range.Start),
                From(range.End));
        }
        private static DomainPosition From(MessagingPosition position)
        {
            return new DomainPosition(position.Line,
                position.Character);
        }
        private static DocumentPosition To(PluginPosition position)
        {
            return new DocumentPosition(position.Line,
                position.Character);
        }
        private static DocumentPosition To(DomainPosition position)
        {
            // The domain position stores its column as Offset, which goes into the same slot that
            // Character fills for plugin positions; for example, domain (4, 12) becomes
            // DocumentPosition(4, 12).
            return new DocumentPosition(position.Line,
                position.Offset);
        }
    }
}
