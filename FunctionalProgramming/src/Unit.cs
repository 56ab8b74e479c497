/*
 * The single "no value" value, used where a generic type needs a type argument but there is
 * nothing to carry, e.g. Option<Unit> for a plain condition or Result<Unit> for an action.
 */
namespace FunctionalProgramming;

/// <summary>
/// Type with exactly one value.
/// </summary>
public readonly struct Unit : IEquatable<Unit>
{
    public static Unit Default => default;

    public bool Equals(Unit other) => true;

    public override bool Equals(object? obj) => obj is Unit;

    public override int GetHashCode() => 0;

    public override string ToString() => "()";
}
