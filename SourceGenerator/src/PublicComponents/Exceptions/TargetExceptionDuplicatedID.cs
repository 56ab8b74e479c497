/*
 * Exception whose message is the localized duplicate-ID text, formatted with the repeated target
 * ID.
 */
using System;
using SourceGenerator.Properties;

namespace SourceGenerator.PublicComponents.Exceptions
{
    public class TargetExceptionDuplicatedID : Exception
    {
        public TargetExceptionDuplicatedID(string id) : base(string.Format(Strings.DupIdsAtTarget, id)) { }
    }
}
