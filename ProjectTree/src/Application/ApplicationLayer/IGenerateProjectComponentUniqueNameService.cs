/*
 * Makes a component name that no component of the project uses yet (the unique-name rule of
 * Project): the base name itself when it is free, else the base name with the smallest number
 * from 1 that is free ("Program", "Program1", "Program2"...).
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer;

public interface IGenerateProjectComponentUniqueNameService
{
    string Generate(ProjectSnapshot project, string baseName);
}

internal sealed class GenerateProjectComponentUniqueNameService : IGenerateProjectComponentUniqueNameService
{
    public string Generate(ProjectSnapshot project, string baseName)
    {
        var names = new Project(project);
        if (!names.IsNameTaken(baseName))
            return baseName;

        var number = 1;
        while (names.IsNameTaken(baseName + number))
            number++;
        return baseName + number;
    }
}
