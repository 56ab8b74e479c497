/*
 * Reports the project file name the user picked, stored without checks.
 */
namespace Application.Messages
{
    public class ProjectFileSelected
    {
        public ProjectFileSelected(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
