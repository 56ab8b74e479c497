/*
 * Finds the device target packages beside the executable: all of them, or the one a project
 * names (by its file name, or by a full path that exists).
 */
using FunctionalProgramming;

namespace ProjectTree.Application;

public interface IFindTargetsFilenamesService
{
    IReadOnlyList<string> FindAll();

    Option<string> Find(string targetFileName);
}
