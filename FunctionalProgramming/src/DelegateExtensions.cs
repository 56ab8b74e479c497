/*
 * Holder for extensions on delegates. Only imported (`using static`) by 012 MessageAdapter; no
 * member is called yet.
 */
namespace FunctionalProgramming;

public static class DelegateExtensions
{
}
