/*
 * Sealed exception thrown for invalid input, such as missing or too-long environment defines and
 * malformed firmware versions.
 */
using System;

namespace SourceGenerator.PublicComponents.Exceptions
{

    public sealed class SourceGeneratorException : Exception
    {
        public SourceGeneratorException() : base() { }

        public SourceGeneratorException(string message) : base(message) { }
    }
}
