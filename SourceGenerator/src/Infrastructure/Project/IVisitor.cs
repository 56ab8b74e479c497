/*
 * Visitor contract that turns one project node into a name-to-value section map, sharing channel
 * counters by reference across calls.
 */
using System.Collections.Generic;
namespace SourceGenerator.Infrastructure.Project
{
	internal interface IVisitor
	{
		Dictionary<string, string> Visit(ProjectNodeInternal InputNode, bool isPassive, bool HasNoPassiveSubcomponents, List<Dictionary<string, string>> previousSectionsList, ref int ChannelsInSlave, ref int Index, IReadOnlyDictionary<string, string> GlobalEnvironment);
	}
}
