/*
 * Immutable value passed when opening a project: the project file name, the main presenter agent
 * and the completion header that goes with the request.
 */
using UniformResourceName;
using AgentModel.Contract;
using FunctionalProgramming;
using AgentModel.Messages;

namespace Application
{
	public readonly struct OpenProjectContext
	{
		public OpenProjectContext(string projectFileName, IAgent mainPresenter, CompletionHeader header)
		{
			ProjectFileName = projectFileName;
			MainPresenter = mainPresenter;
			Header = header;
		}

		public string ProjectFileName { get;}
		public IAgent MainPresenter { get; }
		public CompletionHeader Header { get; }
	}
}
