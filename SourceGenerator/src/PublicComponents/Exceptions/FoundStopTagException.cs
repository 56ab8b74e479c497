/*
 * Exception that marks processing stopped at a stop tag. It is a separate type from
 * SourceGeneratorException, so the two can be caught apart.
 */
using System;

namespace SourceGenerator.PublicComponents.Exceptions
{
    /// <summary>
    /// This exception is specific, for situations when processing is stopped by one of stop tags
    /// </summary>
    public sealed class FoundStopTagException : Exception
    {
        public FoundStopTagException() : base() { }

        public FoundStopTagException(string message) : base(message) { }

    }
}
