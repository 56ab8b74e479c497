/*
 * Holds either one value (Some) or nothing (None). The struct's default value is None, so a field
 * that was never assigned reads as None. A null converts to None, and the NoneType marker returned
 * by Prelude.None converts to None of any element type. The instance members here (Match, Tap,
 * Where, Bind, ThrowIfNone, Ignore, equality) are the core; OptionExtensions builds the rest of the
 * pipeline on top of Match and IsSome.
 */
namespace FunctionalProgramming;

/// <summary>
/// Marker without a value, the type of <see cref="Prelude.None"/>; converts to None of any
/// <see cref="Option{T}"/>.
/// </summary>
public readonly struct NoneType
{
    public override string ToString() => "None";
}

/// <summary>
/// Optional value: Some(value) or None. default(Option&lt;T&gt;) is None.
/// </summary>
public readonly struct Option<T> : IEquatable<Option<T>>
{
    private readonly T _value;

    /// <summary>
    /// True for Some. A plain auto-property, so it is false in the default (None) value.
    /// </summary>
    public bool IsSome { get; }

    internal Option(T value)
    {
        _value = value;
        IsSome = true;
    }

    /// <summary>
    /// A null value gives None, any other value gives Some(value).
    /// </summary>
    public static implicit operator Option<T>(T value) => value is null ? default : new Option<T>(value);

    public static implicit operator Option<T>(NoneType _) => default;

    /// <summary>
    /// Calls <paramref name="whenSome"/> with the value or <paramref name="whenNone"/>, and returns
    /// what the called function returns. Only one of the two runs.
    /// </summary>
    public TR Match<TR>(Func<T, TR> whenSome, Func<TR> whenNone) =>
        IsSome ? whenSome(_value) : whenNone();

    public void Match(Action<T> whenSome, Action whenNone)
    {
        if (IsSome) whenSome(_value);
        else whenNone();
    }

    /// <summary>
    /// Runs the side effect for Some and returns the same Option.
    /// </summary>
    public Option<T> Tap(Action<T> action)
    {
        if (IsSome) action(_value);
        return this;
    }

    /// <summary>
    /// Runs the asynchronous side effect for Some; the returned task completes with the same
    /// Option after that effect has finished. For None nothing runs.
    /// </summary>
    public Task<Option<T>> Tap(Func<T, Task> func) =>
        IsSome ? TapAsync(this, func) : Task.FromResult(this);

    private static async Task<Option<T>> TapAsync(Option<T> option, Func<T, Task> func)
    {
        await func(option._value).ConfigureAwait(false);
        return option;
    }

    /// <summary>
    /// Keeps Some only when the predicate holds for its value.
    /// </summary>
    public Option<T> Where(Func<T, bool> predicate) =>
        IsSome && predicate(_value) ? this : default;

    public Option<TR> Bind<TR>(Func<T, Option<TR>> func) =>
        IsSome ? func(_value) : default;

    /// <summary>
    /// Returns the same Option for Some and throws a new <typeparamref name="TException"/> for None.
    /// </summary>
    public Option<T> ThrowIfNone<TException>() where TException : Exception, new() =>
        IsSome ? this : throw new TException();

    /// <summary>
    /// Returns the same Option for Some and throws <see cref="InvalidOperationException"/> for None.
    /// </summary>
    public Option<T> ThrowIfNone() => ThrowIfNone<InvalidOperationException>();

    /// <summary>
    /// Drops the Option at the end of a chain of synchronous steps.
    /// </summary>
    public void Ignore()
    {
    }

    public bool Equals(Option<T> other) =>
        IsSome == other.IsSome && (!IsSome || EqualityComparer<T>.Default.Equals(_value, other._value));

    public override bool Equals(object? obj) => obj is Option<T> other && Equals(other);

    public override int GetHashCode() => IsSome ? HashCode.Combine(true, _value) : 0;

    public static bool operator ==(Option<T> left, Option<T> right) => left.Equals(right);

    public static bool operator !=(Option<T> left, Option<T> right) => !left.Equals(right);

    public override string ToString() => IsSome ? $"Some({_value})" : "None";
}
