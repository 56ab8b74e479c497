/*
 * Pairs a text value with a flag saying whether it is forced, compared by value on both.
 */
namespace OnlineMode.Application.Domain.Session
{
    using System;
    using System.Collections.Generic;
    using AgentModel;

    internal sealed class PreparedValue : ValueObject<PreparedValue>
    {
        public PreparedValue(String value, Boolean isForced)
        {
            this.Value = value;
            this.IsForced = isForced;
        }

        public String Value { get; }
        public Boolean IsForced { get; }

        /// <summary>
        /// "10" forced and "10" not forced are unequal, because the flag counts toward equality.
        /// </summary>
        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return Value;
            yield return IsForced;
        }
    }
}
