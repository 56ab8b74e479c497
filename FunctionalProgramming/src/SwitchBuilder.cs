/*
 * Builds an expression-style switch from immutable builders. The value is captured once, and each
 * Case returns either the builder unchanged or a new one marked as matched and carrying its
 * result. An OrDefault call ends the chain. The first matching case wins, and later cases skip
 * their comparisons, predicates and factories. SwitchBuilder<T> lets the first Case infer the
 * result type and forwards every call to SwitchBuilder<T, TResult>. Both are readonly ref structs,
 * so a chain lives on the stack and can't be stored in a field, boxed, captured by a lambda or
 * kept across an await.
 */
using System.Runtime.CompilerServices;

#nullable enable

namespace FunctionalProgramming;

/// <summary>
/// Builder for pattern-matching that takes the result type from the first case.
/// </summary>
public readonly ref struct SwitchBuilder<T>
{
    /// <summary>
    /// The switched value, passed unchanged to a new two-type builder by whichever Case runs first
    /// and so decides TResult.
    /// </summary>
    private readonly T _value;

    /// <summary>
    /// Initializes a new instance with the specified value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal SwitchBuilder(T value)
    {
        // The constructor is internal, so code outside the assembly obtains a builder from the
        // Switch extension rather than by calling new.
        _value = value;
    }

    /// <summary>
    /// Match a specific value pattern.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case<TResult>(
        T pattern, TResult result, IEqualityComparer<T>? comparer = null) =>
        new SwitchBuilder<T, TResult>(_value).Case(pattern, result, comparer);

    /// <summary>
    /// Match with a predicate.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case<TResult>(
        Func<T, bool> predicate, TResult result) =>
        new SwitchBuilder<T, TResult>(_value).Case(predicate, result);

    /// <summary>
    /// Match a value and compute result lazily.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case<TResult>(
        T pattern, Func<TResult> factory, IEqualityComparer<T>? comparer = null) =>
        new SwitchBuilder<T, TResult>(_value).Case(pattern, factory, comparer);

    /// <summary>
    /// Match with predicate and compute result lazily.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case<TResult>(
        Func<T, bool> predicate, Func<TResult> factory) =>
        new SwitchBuilder<T, TResult>(_value).Case(predicate, factory);

    /// <summary>
    /// Match a value and compute result from input.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case<TResult>(
        T pattern, Func<T, TResult> factory, IEqualityComparer<T>? comparer = null) =>
        new SwitchBuilder<T, TResult>(_value).Case(pattern, factory, comparer);

    /// <summary>
    /// Match with predicate and compute result from input.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case<TResult>(
        Func<T, bool> predicate, Func<T, TResult> factory) =>
        new SwitchBuilder<T, TResult>(_value).Case(predicate, factory);

    /// <summary>
    /// Match derived type.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case<TDerived, TResult>(
        Func<TDerived, TResult> factory)
        where TDerived : T =>
        new SwitchBuilder<T, TResult>(_value).Case<TDerived>(factory);
}

/// <summary>
/// Builder for pattern-matching and computing results.
/// Provides a fluent syntax for switch statement when a value is mapped from the switch.
/// </summary>
public readonly ref struct SwitchBuilder<T, TResult>
{
    /// <summary>
    /// The captured input, read by every Case and by the OrDefault overload that takes it.
    /// </summary>
    private readonly T _value;
    /// <summary>
    /// Set once a case matches and never cleared; every later Case checks it first, which is what
    /// makes the first match win.
    /// </summary>
    private readonly bool _matched;
    /// <summary>
    /// The winning case's value, meaningful only when _matched is true.
    /// </summary>
    private readonly TResult _directResult;

    /// <summary>
    /// Initializes a new instance with the specified value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal SwitchBuilder(T value)
    {
        _value = value;
        _matched = false;
        // default! silences the nullable warning for a placeholder that OrDefault never returns,
        // because OrDefault checks _matched first.
        _directResult = default!;
    }

    /// <summary>
    /// Only the Case methods use this constructor to produce the matched state, so a caller can't
    /// create a matched builder directly.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private SwitchBuilder(T value, bool matched, TResult directResult)
    {
        _value = value;
        _matched = matched;
        _directResult = directResult;
    }

    /// <summary>
    /// Matches a specific value pattern using default equality comparison.
    /// </summary>
    /// <param name="pattern">The value pattern to match against.</param>
    /// <param name="result">The result to return if the pattern matches.</param>
    /// <param name="comparer">Optional custom equality comparer; uses default if null.</param>
    /// <returns>
    /// A new <see cref="SwitchBuilder{T,TResult}"/> with the case added, or the original builder if already matched.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case(T pattern, TResult result, 
        IEqualityComparer<T>? comparer = null)
    {
        // Returning this hands back a copy of an unchanged readonly struct, so skipping a case
        // allocates nothing. The result argument was still evaluated by the caller; only the
        // factory overloads defer work.
        if (_matched) return this;
        
        // A null comparer falls back to the cached EqualityComparer<T>.Default. A custom one such
        // as StringComparer.OrdinalIgnoreCase lets "ABC" match the pattern "abc".
        var eq = comparer ?? Comparer;
        // The current value goes first and the pattern second, which matters only for a comparer
        // whose Equals isn't symmetric.
        if (!eq.Equals(_value, pattern)) return this;
        
        // For example, 5.Switch<int, string>().Case(5, "five").Case(x => x > 3, "big") ends with
        // "five", because the second Case sees _matched and returns at once.
        return new SwitchBuilder<T, TResult>(_value, matched: true, directResult: result);
    }

    /// <summary>
    /// Matches using a predicate function.
    /// </summary>
    /// <param name="predicate">The function to test the value against.</param>
    /// <param name="result">The result to return if the predicate returns true.</param>
    /// <returns>
    /// A new <see cref="SwitchBuilder{T,TResult}"/> with the case added, or the original builder if already matched.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case(Func<T, bool> predicate, TResult result)
    {
        if (_matched) return this;
        // The predicate is invoked only while no earlier case has matched, so it may assume the
        // earlier patterns failed.
        if (!predicate(_value)) return this;
        return new SwitchBuilder<T, TResult>(_value, matched: true, directResult: result);
    }

    /// <summary>
    /// Matches a specific value pattern using default equality comparison.
    /// </summary>
    /// <param name="pattern">The value pattern to match against.</param>
    /// <param name="factory">A factory function to compute the result if the pattern matches.</param>
    /// <param name="comparer">Optional custom equality comparer; uses default if null.</param>
    /// <returns>
    /// A new <see cref="SwitchBuilder{T,TResult}"/> with the case added, or the original builder if already matched.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case(T pattern, Func<TResult> factory, 
        IEqualityComparer<T>? comparer = null)
    {
        if (_matched) return this;
        
        var eq = comparer ?? Comparer;
        if (!eq.Equals(_value, pattern)) return this;
        
        // factory is called only here, after the match, so an expensive result is built at most
        // once per chain.
        return new SwitchBuilder<T, TResult>(_value, matched: true, directResult: factory());
    }

    /// <summary>
    /// Matches using a predicate function.
    /// </summary>
    /// <param name="predicate">The function to test the value against.</param>
    /// <param name="factory">A factory function to compute the result if the predicate returns true.</param>
    /// <returns>
    /// A new <see cref="SwitchBuilder{T,TResult}"/> with the case added, or the original builder if already matched.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case(Func<T, bool> predicate, Func<TResult> factory)
    {
        if (_matched) return this;
        if (!predicate(_value)) return this;
        // The same lazy rule as the pattern form applies: factory runs only after the predicate
        // has returned true.
        return new SwitchBuilder<T, TResult>(_value, matched: true, directResult: factory());
    }
    
    /// <summary>
    /// Matches a specific value pattern using default equality comparison.
    /// </summary>
    /// <param name="pattern">The value pattern to match against.</param>
    /// <param name="factory">A factory function to compute the result if the pattern matches.</param>
    /// <param name="comparer">Optional custom equality comparer; uses default if null.</param>
    /// <returns>
    /// A new <see cref="SwitchBuilder{T,TResult}"/> with the case added, or the original builder if already matched.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case(T pattern, Func<T, TResult> factory, 
        IEqualityComparer<T>? comparer = null)
    {
        if (_matched) return this;
        
        var eq = comparer ?? Comparer;
        if (!eq.Equals(_value, pattern)) return this;
        
        // The factory receives the switched value itself, so the result can be derived from it, as
        // in Case(0, v => v.ToString()).
        return new SwitchBuilder<T, TResult>(_value, matched: true, directResult: factory(_value));
    }

    /// <summary>
    /// Matches using a predicate function.
    /// </summary>
    /// <param name="predicate">The function to test the value against.</param>
    /// <param name="factory">A factory function to compute the result if the predicate returns true.</param>
    /// <returns>
    /// A new <see cref="SwitchBuilder{T,TResult}"/> with the case added, or the original builder if already matched.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case(Func<T, bool> predicate, Func<T, TResult> factory)
    {
        if (_matched) return this;
        if (!predicate(_value)) return this;
        // For example, Case(x => x > 100, x => x / 10) on 250 yields 25, while on 50 it leaves the
        // builder unmatched.
        return new SwitchBuilder<T, TResult>(_value, matched: true, directResult: factory(_value));
    }

    /// <summary>
    /// Matches if the value can be cast to the specified derived type.
    /// </summary>
    /// <typeparam name="TDerived">The derived type to attempt pattern matching against.</typeparam>
    /// <param name="factory">A factory function to compute the result if the cast succeeds.</param>
    /// <returns>
    /// A new <see cref="SwitchBuilder{T,TResult}"/> with the case added, or the original builder if already matched.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SwitchBuilder<T, TResult> Case<TDerived>(Func<TDerived, TResult> factory) 
        where TDerived : T
    {
        if (_matched) return this;
        // This is a type test, not an equality check. null never matches because is fails on null,
        // and the cast value typed reaches the factory so it can use members of TDerived.
        if (_value is not TDerived typed) return this;

        return new SwitchBuilder<T, TResult>(_value, matched: true, directResult: factory(typed));
    }

    /// <summary>
    /// Returns the matched result or a default value if no match was found.
    /// </summary>
    /// <param name="defaultValue">The value to return if no pattern matches.</param>
    /// <returns>The matched result or <paramref name="defaultValue"/>.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TResult OrDefault(TResult defaultValue)
    {
        // Ends the chain with the stored result if any case matched, or else defaultValue, which
        // the caller evaluated beforehand either way.
        return _matched ? _directResult : defaultValue;
    }

    /// <summary>
    /// Returns the matched result or the result of a factory function if no match was found.
    /// </summary>
    /// <param name="defaultFactory">A factory function to compute the default value.</param>
    /// <returns>The matched result or the computed default value.</returns>
    /// <remarks>
    /// The factory is only invoked if no pattern matched.
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TResult OrDefault(Func<TResult> defaultFactory)
    {
        // defaultFactory runs only when no case matched, so a costly fallback is skipped after a
        // match.
        return _matched ? _directResult : defaultFactory();
    }

    /// <summary>
    /// Returns the matched result or the result of a factory function that accepts the
    /// original value if no match was found.
    /// </summary>
    /// <param name="defaultFactory">A factory function to compute the default value from the original input.</param>
    /// <returns>The matched result or the computed default value.</returns>
    /// <remarks>
    /// The factory is only invoked if no pattern matched.
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TResult OrDefault(Func<T, TResult> defaultFactory)
    {
        // The fallback can be computed from the unmatched value, as in v => $"unknown {v}".
        return _matched ? _directResult : defaultFactory(_value);
    }

    /// <summary>
    /// Cached once for each closed generic type, so builders for int and for string each hold their
    /// own default comparer.
    /// </summary>
    private static readonly EqualityComparer<T> Comparer = EqualityComparer<T>.Default;
}
