/*
 * Constant helpers of the target model, imported with using static by the section engine, which
 * uses none of them at present.
 */
namespace SourceGenerator.Infrastructure.Target;

internal static class ConstValuesHelpers
{
}
