/*
 * Immutable request to create a project. It bundles the project file name, the target identifier
 * and file name, the modification name and the authors with the main presenter agent. Every value
 * is stored as given without checks, so callers must pass valid data.
 */
using AgentModel.Contract;

namespace Application.Messages
{
    public sealed class CreateProject
    {
        public string ProjectFileName { get; }

        public string TargetUId { get; }

        public string TargetFileName { get; }

        public string ModificationName { get; }

        public string Authors { get; }

        public IAgent MainPresenter { get; }

        public CreateProject(string projectFileName, string targetUId,
           string targetFileName, string modificationName, string authors, IAgent mainPresenter)
        {
            ProjectFileName = projectFileName;
            TargetUId = targetUId;
            TargetFileName = targetFileName;
            ModificationName = modificationName;
            Authors = authors;
            MainPresenter = mainPresenter;
        }
    }
}
