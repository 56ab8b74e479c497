/*
 * Stores a line and character pair as a value, with equality over both.
 */
namespace OnlineMode.Application.Domain.Session
{
    using System;
    using System.Collections.Generic;
    using AgentModel;

    internal sealed class Position : ValueObject<Position>
    {
        internal Position(UInt32 line, UInt32 character)
        {
            this.Line = line;
            this.Character = character;
        }

        public UInt32 Line { get; }
        public UInt32 Character { get; }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return this.Line;
            yield return this.Character;
        }
    }
}
