/*
 * Starts a fluent switch on any value, letting the first Case or an explicit type argument fix the
 * result type.
 */
using System.Runtime.CompilerServices;

namespace FunctionalProgramming;

public static class SwitchExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static SwitchBuilder<T> Switch<T>(this T value) => new(value);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static SwitchBuilder<T, TResult> Switch<T, TResult>(this T value) => new(value);
}
