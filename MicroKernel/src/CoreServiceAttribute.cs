/*
 * Marks a class in an assembly of the CoreServices folder as a core service: AssemblyLoader binds
 * it as a singleton to itself and to every interface it implements. Found by its simple name.
 */
namespace MicroKernel;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class CoreServiceAttribute : Attribute;
