/*
 * Finds the project file (*.galtenix) of a folder: the first one by name, or nothing when the
 * folder is missing or holds none.
 */
using FunctionalProgramming;

namespace JalmenexGaltenix.Infrastructure.Details;

public interface IFindProjectFileName
{
    Option<string> Find(string folder);
}

public sealed class FindProjectFileName : IFindProjectFileName
{
    public Option<string> Find(string folder) =>
        Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, "*.galtenix", SearchOption.TopDirectoryOnly).Order(StringComparer.Ordinal).FirstOrDefault().AsOption()
            : default(Option<string>);
}
