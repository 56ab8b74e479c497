/*
 * Assembles the internal component tree for code generation by walking the target hardware
 * template from its PLC root and attaching the user's project components wherever the template's
 * connectors accept them. GetTargetTree recurses through each component's connectors. It calls
 * ImplementLeafsFromUserSubTree to claim matching user components and ThrowIfMoreThenOne to reject
 * a fixed or slot connector that several of them could fill. The user component list is passed by
 * reference and shrinks as components are claimed, while one iterator is shared across the whole
 * recursion to number instance names. PrepareFullTreeBasedOnTarget drives the walk, prunes
 * duplicated entries under the POU aggregator and fails if any user component is left unclaimed.
 */
using SourceGenerator.Infrastructure.Output;
using SourceGenerator.Infrastructure.Project;
using SourceGenerator.Infrastructure.Target;
using SourceGenerator.Properties;
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace SourceGenerator.Domain.SourcesGen
{
    internal partial class SourcesGenInternal
    {
        /// <summary>
        /// Returns the node for CurrentRoot with its connected subtree, removing every user
        /// component it uses from projectLeafs. A user component whose Id equals the template
        /// component's Id replaces the generated node, so the user's instance name is kept;
        /// otherwise a new node is named Name_N from iterator.
        /// </summary>
        public static ProjectNodeInternal? GetTargetTree(string prefix, TargetLeafAndTemlates CurrentRoot, IEnumerable<TargetLeafAndTemlates> TargetLeafsData, ref List<ProjectNodeContainer> projectLeafs, ref int iterator)
        {
            // Recursive calls always pass "[type]:" and the entry point passes "[root]:", so only
            // an outside caller can reach this throw.
            if (string.IsNullOrEmpty(prefix))
            {
                throw new SourceGeneratorException(Strings.UnknownRootNode);
            }
            if (CurrentRoot == null)
            {
                return null;
            }
            if (TargetLeafsData == null)
            {
                return null;
            }
            List<ProjectNodeInternal> tempNodes = [];
            // Leaf and Component must be set on every template entry, since they are dereferenced
            // directly here.
            if (CurrentRoot.Leaf!.Component!.Connectors != null)
            {
                IEnumerable<Connector>? tempConnections = CurrentRoot?.Leaf?.Component?.Connectors;
                if ((tempConnections?.Any() ?? false) == true)
                {
                    foreach (Connector item in CurrentRoot.Leaf.Component.Connectors)
                    {
                        // A "var" connector accepts any number of user components, so all matches
                        // are added without an ambiguity check.
                        if (item.Type == "var")
                        {
                            List<ProjectNodeInternal> GoodLeafs = ImplementLeafsFromUserSubTree(CurrentRoot, item ?? throw new SourceGeneratorException(Strings.UndefinedConnectionGroup), TargetLeafsData, ref projectLeafs);
                            tempNodes.AddRange(GoodLeafs);
                        }
                        // Fixed connectors, and slots with a default component, hold at most one
                        // component; a slot without a default is skipped.
                        if (item.Type == "fix" || (item.Type == "slot" && item.ConnectedByDefaultComponentID != null))
                        {
                            TargetLeafAndTemlates? ComponentFromTarget = TargetServices.GetById(TargetLeafsData, item?.ConnectedByDefaultComponentID ?? "");
                            // A non-empty default id that names no template component is a
                            // configuration error.
                            if (!string.IsNullOrEmpty(item?.ConnectedByDefaultComponentID) && ComponentFromTarget == null) throw new SourceGeneratorException(string.Format(Strings.UnknownDefaultComponent, item?.Id ?? "Unknown", CurrentRoot.Leaf.Component.Id));
                            if (ComponentFromTarget != null)
                            {
                                List<ProjectNodeInternal> NodesForAddToSlotOrFix = ImplementLeafsFromUserSubTree(CurrentRoot, item ?? throw new SourceGeneratorException(Strings.UndefinedConnectionGroup), TargetLeafsData, ref projectLeafs);
                                // User components take precedence over the default: if any match,
                                // the default component is not instantiated.
                                if (NodesForAddToSlotOrFix?.Count > 0)
                                {
                                    ThrowIfMoreThenOne(CurrentRoot.Leaf.Component.DisplayName ?? "Unknown", item?.DisplayName ?? "\"Unknown\"", NodesForAddToSlotOrFix);
                                    tempNodes.AddRange(NodesForAddToSlotOrFix);
                                    continue;
                                }
                                // With no user component to fill the connector, the default
                                // component is built recursively, sharing the same projectLeafs
                                // and iterator.
                                ProjectNodeInternal? tempSub = GetTargetTree($"[{item?.Type}]:", ComponentFromTarget, TargetLeafsData, ref projectLeafs, ref iterator);
                                tempNodes.Add(tempSub ?? throw new SourceGeneratorException(string.Format(Strings.CantCreateComponentsOfConnection, item?.DisplayName ?? "Unknown", ComponentFromTarget?.Leaf?.Component?.DisplayName ?? "Unknown")));

                            }
                        }
                    }
                    // The counter advances before the match check, so a number is used up even
                    // when a user component supplies the node.
                    iterator++;
                    // A user component with the same Id as this template component takes over the
                    // node, keeping its own instance name and receiving the children collected
                    // above.
                    IEnumerable<ProjectNodeContainer>? ComponentsInProjectWithThisIdInModules = projectLeafs?.Where(x => x.Id == CurrentRoot.Leaf.Component.Id);
                    if (ComponentsInProjectWithThisIdInModules?.Any() ?? false)
                    {
                        ProjectNodeContainer model = ComponentsInProjectWithThisIdInModules?.First() ?? new ProjectNodeStandart() { Id = "::nonono", InstanceName = "nononon" };
                        ProjectNodeInternal? modelpast = ProjectNodeToProjectNodeInternal(model);
                        (modelpast as ProjectNodeInternalInstanced)?.SetNodes(tempNodes);
                        // The children collected above hang on the user's node, as they do on a
                        // generated node below.
                        foreach (var child in tempNodes)
                            child?.SetParent(modelpast);

                        // Removed so PrepareFullTreeBasedOnTarget does not report it as unlinked
                        // and later lookups cannot claim it again.
                        projectLeafs?.Remove(ComponentsInProjectWithThisIdInModules?.First() ?? new ProjectNodeStandart { Id = "::nonono", InstanceName = "nononon" });

                        return modelpast;
                    }
                    // Example: with iterator at 3 on entry, the increment above makes it 4, the
                    // name becomes Name_4, and iterator is 5 afterwards.
                    var node = new ProjectNodeInternalStandard
                    {
                        Id = CurrentRoot.Leaf.Component.Id,
                        InstanceName = $"{CurrentRoot.Leaf.Component.Name}_{iterator++}",
                        Nodes = tempNodes
                    };
                    foreach (var child in tempNodes)
                    {
                        child?.SetParent(node);
                    }
                    return node;
                }
            }
            // Connector-less path: tempNodes is still empty here, and a number is reserved even if
            // a user component replaces the node.
            string id = $"{CurrentRoot.Leaf.Component.Name}_{iterator++}";
            IEnumerable<ProjectNodeContainer>? ComponentsInProjectWithThisId = projectLeafs?.Where(x => x.Id == CurrentRoot.Leaf.Component.Id);
            if (ComponentsInProjectWithThisId != null && ComponentsInProjectWithThisId.Any())
            {
                ProjectNodeContainer model = ComponentsInProjectWithThisId?.First() ?? new ProjectNodeStandart { Id = "::nonono", InstanceName = "nononon" };
                ProjectNodeInternal pastC = ProjectNodeToProjectNodeInternal(model);
                projectLeafs?.Remove(ComponentsInProjectWithThisId?.First() ?? new ProjectNodeStandart { Id = "::nonono", InstanceName = "nononon" });
                return pastC;
            }
            // Логика  выбора типа 
            string EditorName = CurrentRoot.Leaf.Component.Editor;
            // When Editor has at least two dots, the part before the first dot is dropped, e.g.
            // "a.task_editor.plugin" becomes "task_editor.plugin"; a name with one dot or none is
            // compared as is.
            int PluginSeparatorChar = EditorName.IndexOf('.');
            if (PluginSeparatorChar != -1 && EditorName.IndexOf('.', PluginSeparatorChar + 1) != -1)
                EditorName = EditorName[(PluginSeparatorChar + 1)..];
            // A programm node reuses the number taken for id, while task and standard nodes take a
            // fresh one: from iterator 0, id is Name_0, a task node is named Name_1, and iterator
            // ends at 2.
            return EditorName switch
            {
                "programm_editor.plugin" => new ProjectNodeInternalProgramm
                {
                    Id = CurrentRoot.Leaf.Component.Id,
                    InstanceName = id
                },
                "task_editor.plugin" => new ProjectNodeInternalTask
                {
                    Id = CurrentRoot.Leaf.Component.Id,
                    InstanceName = $"{CurrentRoot.Leaf.Component.Name}_{iterator++}",
                    Nodes = tempNodes
                },
                _ => new ProjectNodeInternalStandard
                {
                    Id = CurrentRoot.Leaf.Component.Id,
                    InstanceName = $"{CurrentRoot.Leaf.Component.Name}_{iterator++}",
                    Nodes = tempNodes
                },
            };
        }

        /// <summary>
        /// Only more than one candidate is an error; zero or one returns silently. Names are joined
        /// with commas and the trailing comma is cut, so nodes A and B give "A,B"; non-instanced
        /// nodes contribute an empty name.
        /// </summary>
        private static void ThrowIfMoreThenOne(string fromComponentName, string connectionName, List<ProjectNodeInternal>? NodesForAddToSlotOrFix)
        {
            if (NodesForAddToSlotOrFix?.Count > 1)
            {
                string temp = "";
                foreach (var item in NodesForAddToSlotOrFix ?? [])
                {
                    temp += (item as ProjectNodeInternalInstanced)?.InstanceName + ",";
                }
                temp = temp[..^1];
                throw new SourceGeneratorException(string.Format(Strings.FoundAmbiguousConnections, fromComponentName, connectionName, temp));
            }
        }

        /// <summary>
        /// Claims every user component that fits connector, either directly or through a template
        /// parent found by its VisuId, and returns the nodes to attach.
        /// </summary>
        private static List<ProjectNodeInternal> ImplementLeafsFromUserSubTree(TargetLeafAndTemlates CurrentRoot, Connector connector, IEnumerable<TargetLeafAndTemlates> TargetLeafsData, ref List<ProjectNodeContainer> projectLeafs)
        {
            List<ProjectNodeInternal> GoodLeafs = [];
            // Removals wait until after the loop, because removing from projectLeafs while
            // enumerating it would throw.
            List<ProjectNodeContainer> RemoveItems = [];
            foreach (ProjectNodeContainer projectLeaf in projectLeafs)
            {
                if (TargetServices.CanDirectLink(CurrentRoot?.Leaf?.Component?.Id ?? "", connector, projectLeaf.Id, TargetLeafsData))
                {
                    GoodLeafs.Add(ProjectNodeToProjectNodeInternal(projectLeaf));
                    RemoveItems.Add(projectLeaf);
                }
                else
                {
                    // Not directly linkable: try the template component owning this user
                    // component's VisuId as an intermediate between CurrentRoot and the user
                    // component.
                    TargetLeafAndTemlates? BeetweenComponent = TargetServices.GetParentByVisuID(TargetLeafsData, projectLeaf.VisuId ?? "::nonono");
                    if (BeetweenComponent != null)
                    {
                        if (TargetServices.CanDirectLink(CurrentRoot?.Leaf?.Component?.Id ?? "", connector, BeetweenComponent?.Leaf?.Component?.Id ?? "::nonono", TargetLeafsData))
                        {
                            // The link from CurrentRoot to that intermediate must also have a
                            // non-empty type.
                            if (!string.IsNullOrEmpty(TargetServices.TakeLink(CurrentRoot?.Leaf?.Component?.Id ?? "", BeetweenComponent?.Leaf?.Component?.Id ?? "::nonono", TargetLeafsData).Type))
                            {
                                // User components under the same intermediate are grouped into one
                                // node, reused from GoodLeafs if this call already created it. A
                                // new one gets the fixed number 1000000 appended directly to the
                                // name, e.g. Name1000000.
                                ProjectNodeInternal? modelpast = GoodLeafs.Where(x => x.Id == (BeetweenComponent?.Leaf?.Component?.Id ?? "")).FirstOrDefault();
                                if (modelpast == null) modelpast = new ProjectNodeInternalStandard { Id = BeetweenComponent?.Leaf?.Component?.Id ?? "", InstanceName = $"{BeetweenComponent?.Leaf?.Component?.Name}{1000000}", InstanceNumber = 1000000, Nodes = [] };
                                List<ProjectNodeInternal>? childNodes = (modelpast as ProjectNodeInternalInstanced)?.Nodes?.ToList();
                                childNodes?.Add(ProjectNodeToProjectNodeInternal(projectLeaf));
                                (modelpast as ProjectNodeInternalInstanced)?.SetNodes(childNodes?.AsEnumerable());
                                if (!GoodLeafs.Contains(modelpast ?? new ProjectNodeInternalStandard { Id = "nono", InstanceNumber = 1, InstanceName = "" })) GoodLeafs.Add(modelpast ?? new ProjectNodeInternalStandard { Id = "nono", InstanceNumber = int.MaxValue, InstanceName = "" });
                                // Parents are reassigned for all children each time, including
                                // those added in earlier iterations.
                                foreach (var childitem in (modelpast as ProjectNodeInternalInstanced)?.Nodes ?? [])
                                {
                                    childitem?.SetParent(modelpast ?? new ProjectNodeInternalStandard { Id = "" });
                                }
                                RemoveItems.Add(projectLeaf);
                            }
                        }
                    }
                }
            }
            foreach (ProjectNodeContainer item in RemoveItems)
            {
                _ = projectLeafs.Remove(item);
            }
            return GoodLeafs;
        }

        [GeneratedRegex(@"\{\%((\[[^\]]+\])?|(\<[^\>]+\>)?)?(\w|\#|\.)+(\$)?(\@([AODPU]|(L([a-z_])+)))*((\[[^\]]+\])?|(\<[^\>]+\>)?)?\%\}")]
        public static partial Regex SectionRegexp();
        /// <summary>
        /// Walks the tree depth-first, parent before children, appending each node to the list for
        /// its Id, so all instances of one template component are grouped in tree order. A node
        /// with a null Id is filed under "::nonono".
        /// </summary>
        private static void Tree2DictionaryId2Instance(ProjectNodeInternal RootComponent, ref Dictionary<string, List<ProjectNodeInternal>> Id2Nodes)
        {
            if (RootComponent == null) return;
            if (Id2Nodes.TryGetValue(RootComponent?.Id ?? "::nonono", out List<ProjectNodeInternal>? lst))
            {
                lst.Add(RootComponent ?? new ProjectNodeInternalStandard());
            }
            else Id2Nodes[RootComponent?.Id ?? "::nonono"] = [RootComponent ?? new ProjectNodeInternalStandard()];

            foreach (var item in (RootComponent as ProjectNodeInternalInstanced)?.Nodes ?? [])
            {
                Tree2DictionaryId2Instance(item, ref Id2Nodes);
            }
        }

        public ProjectNodeInternal? PrepareFullTreeBasedOnTarget(IEnumerable<ProjectNodeContainer> projectLeafs)
        {
            int iterator = 0;
            // The first component of group "PLC" is the root; a null result throws
            // UnknownRootComponent, while an empty result makes First throw.
            TargetLeafAndTemlates? RootComponent = TargetServices.GetByGroup(Target?.TargetTree, "PLC", false)?.First() ?? throw new SourceGeneratorException(Strings.UnknownRootComponent);
            // Works on a copy, so the removals made during the walk do not touch the caller's
            // sequence.
            List<ProjectNodeContainer> temp = projectLeafs!?.ToList() ?? [];
            ProjectNodeInternalInstanced? root = GetTargetTree("[root]:", RootComponent, Target?.TargetTree, ref temp, ref iterator) as ProjectNodeInternalInstanced;

            // Collects the instance names of instanced nodes placed directly under top-level task
            // nodes.
            IEnumerable<string> InstancesOfProgramOrGVL2Remove = (root?.Nodes?.Where(x => x is ProjectNodeInternalTask))?.SelectMany(y => (y as ProjectNodeInternalInstanced)?.Nodes ?? [])?.Where(z => z is ProjectNodeInternalInstanced)?.Select(x => (x as ProjectNodeInternalInstanced)?.InstanceName ?? "") ?? [];
            ProjectNodeInternal? pous = root?.Nodes?.FirstOrDefault(x => x.Id =="id_POU_ARGEGATOR") ?? new ProjectNodeInternalStandard { InstanceName = "11" };
            // Drops from the aggregator's children any node whose instance name already appears
            // under a task, so that instance is listed only under its task.
            IEnumerable<ProjectNodeInternal>? pousnonconflist = (pous as ProjectNodeInternalInstanced)?.Nodes?.Where(OnePouAtPousList => !InstancesOfProgramOrGVL2Remove.Contains((OnePouAtPousList as ProjectNodeInternalInstanced)?.InstanceName));
            (pous as ProjectNodeInternalInstanced)?.SetNodes(pousnonconflist);

            // Anything left in temp was not claimed by any connector. Instanced leftovers are
            // named in the error; non-instanced ones still cause it but are not listed.
            if (temp.Count > 0)
            {
                string res = string.Join(", ", temp.Where(x => x is ProjectNodeContainerInstanced).Select(x => (x as ProjectNodeContainerInstanced)?.InstanceName).ToList());
                throw new SourceGeneratorException(string.Format(Strings.CantLinkNodes, res));
            }

            // Null when the root node is not an instanced kind.
            return root;
        }
    }

}
