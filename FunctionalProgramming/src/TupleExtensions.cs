/*
 * Calls a two-argument function with the two items of a pair, so a tuple flowing through a chain
 * can be taken apart into named lambda parameters: tuple.Apply((local, remote) => ...).
 */
namespace FunctionalProgramming;

public static class TupleExtensions
{
    public static TR Apply<T1, T2, TR>(this (T1, T2) tuple, Func<T1, T2, TR> func) =>
        func(tuple.Item1, tuple.Item2);
}
