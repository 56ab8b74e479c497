/*
 * Walks the project tree depth-first and visits every child before its parent, so each node's
 * result sees the sections already produced beneath it. Channel counters pass by ref through the
 * recursion. Passive subcomponents keep counting on from their parent, while each non-passive node
 * resets both counters to zero before it is visited.
 */
using SourceGenerator.Infrastructure.Project;
using SourceGenerator.Infrastructure.Target;

namespace SourceGenerator.Domain.SourcesGen;

internal class VisitHelper
{
	internal CancellationToken token;

	/// <summary>
	/// Lists instance names parent-first. A node that is not an instance yields nothing and its
	/// subtree is skipped, and a null input gives an empty sequence.
	/// </summary>
	internal static IEnumerable<string> ProjectTreeToListOnInstances(IEnumerable<ProjectNodeInternal>? TreesOfProject)
	{
		return TreesOfProject?.SelectMany(OneNode =>
				(OneNode is ProjectNodeInternalInstanced pi ? new[] { pi.InstanceName } : null)
				?.Concat(ProjectTreeToListOnInstances((OneNode as ProjectNodeInternalInstanced)?.Nodes) ?? System.Array.Empty<string>())
				?? System.Array.Empty<string>()
		) ?? System.Array.Empty<string>();
	}
	/// <summary>
	/// Gathers every child result list returned during recursion, across all VisitAll calls on this
	/// object.
	/// </summary>
	internal List<Dictionary<string, string>> totalSectionsList = new();

	public VisitHelper(CancellationToken _token)
	{
		token = _token;
	}
	public List<Dictionary<string, string>> VisitAll(TargetTemplate target, ProjectNodeInternal currentProjectNode, IVisitor visitor, List<Dictionary<string, string>> previousSectionsList, IReadOnlyDictionary<string, string> globalEnvironment, bool isPassive, ref int ChannelsInSlave, ref int Index)
	{
		ArgumentNullException.ThrowIfNull(target);
		ArgumentNullException.ThrowIfNull(currentProjectNode);
		ArgumentNullException.ThrowIfNull(visitor);
		ArgumentNullException.ThrowIfNull(previousSectionsList);
		var TotalList = new List<Dictionary<string, string>>();
		bool HasNoPassiveSubcomponents = false;
		if ((currentProjectNode as ProjectNodeInternalInstanced)?.Nodes?.Any() == true)
		{
			foreach (var node in (currentProjectNode as ProjectNodeInternalInstanced)?.Nodes ?? Array.Empty<ProjectNodeInternal>())
			{
				token.ThrowIfCancellationRequested();
				bool IsNewPassive = TargetServices.TakeLink(currentProjectNode.Id, node.Id, target.TargetTree).IsPassiveComponent == true;
				//Если не одиночное включение (тег {subproject_template_makel name=...} или [#ProtoName.InstanceName#])
				if (IsNewPassive && !HasNoPassiveSubcomponents)
				{
					// Only at the first passive child do the counters restart, with Index set one
					// above the parent's upper channel index. This needs the visitor to be a
					// SourceGeneratorLeafVisitor.
					ChannelsInSlave = 0;
					Index = ((SourceGeneratorLeafVisitor)visitor).GetUpperChannelIndex(currentProjectNode.Id) + 1;
					HasNoPassiveSubcomponents = true;
				}
				List<Dictionary<string, string>> DownList = VisitAll(target, node, visitor, TotalList, globalEnvironment, IsNewPassive, ref ChannelsInSlave, ref Index);
				TotalList.AddRange(DownList);
				totalSectionsList.AddRange(DownList);
			}
		}
		if (!isPassive)
		{
			Index = 0;
			ChannelsInSlave = 0;
		}
		TotalList.Add(currentProjectNode.Accept(visitor, isPassive, HasNoPassiveSubcomponents, TotalList, ref ChannelsInSlave, ref Index, globalEnvironment));
		return TotalList;
	}
}
