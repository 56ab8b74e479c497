/*
 * Empty marker message that asks for the project to be built.
 */
namespace Application.Messages
{
    public class BuildProject
    {
    }
}
