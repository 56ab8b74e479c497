/*
 * Describes a breakpoint as a value made of a component id, a file name, a line number and an
 * offset, with equality over all four.
 */
namespace OnlineMode.Application.Domain.Session
{
    using System;
    using System.Collections.Generic;
    using AgentModel;

    internal class Breakpoint : ValueObject<Breakpoint>
    {
        public Breakpoint(Guid componentUId, String fileName, UInt32 lineNumber, UInt32 offset)
        {
            ComponentUId = componentUId;
            FileName = fileName;
            this.LineNumber = lineNumber;
            this.Offset = offset;
        }

        public Guid ComponentUId { get; }

        public String FileName { get; }

        public UInt32 LineNumber { get; }

        public UInt32 Offset { get; }

        /// <summary>
        /// Two breakpoints on the same component, file and line but with offsets 0 and 4 are not
        /// equal, so they count as separate breakpoints.
        /// </summary>
        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return this.ComponentUId;
            yield return this.FileName;
            yield return this.LineNumber;
            yield return this.Offset;
        }
    }
}
