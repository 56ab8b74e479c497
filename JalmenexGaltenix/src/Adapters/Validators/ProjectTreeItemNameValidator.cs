/*
 * Checks a name given to a project tree item: an IEC 61131-3 identifier (a letter or underscore,
 * then letters, digits and single underscores, not ending with an underscore). Validate gives the
 * reason a name is refused, or nothing when it is accepted.
 */
using System.Text.RegularExpressions;
using FunctionalProgramming;

namespace JalmenexGaltenix.Infrastructure.Adapters.Validators;

public sealed partial class ProjectTreeItemNameValidator
{
    [GeneratedRegex("^[A-Za-z_][A-Za-z0-9_]*$")]
    private static partial Regex Identifier();

    public bool IsValid(string name) => !Validate(name).IsSome;

    public Option<string> Validate(string name) =>
        string.IsNullOrWhiteSpace(name) ? Prelude.Some("The name is empty.")
        : !Identifier().IsMatch(name) ? Prelude.Some("A name begins with a letter or an underscore and holds only letters, digits and underscores.")
        : name.Contains("__", StringComparison.Ordinal) ? Prelude.Some("A name holds no two underscores in a row.")
        : name.EndsWith('_') && name.Length > 1 ? Prelude.Some("A name does not end with an underscore.")
        : default;
}
