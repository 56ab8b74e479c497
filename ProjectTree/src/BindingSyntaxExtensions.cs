/*
 * Lets InjectModule set the singleton scope after WithMetadata: Ninject 3.3 offers InSingletonScope
 * only before WithMetadata, and its binding builder is the same object behind both syntaxes.
 */
using Ninject.Syntax;

namespace ProjectTree;

internal static class BindingSyntaxExtensions
{
    public static IBindingNamedWithOrOnSyntax<T> InSingletonScope<T>(this IBindingWithOrOnSyntax<T> syntax) =>
        ((IBindingInSyntax<T>)syntax).InSingletonScope();
}
