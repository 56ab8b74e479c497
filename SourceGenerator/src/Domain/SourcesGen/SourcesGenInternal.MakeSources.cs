/*
 * Validates the project tree and then turns it into source files, so that any error in the tree
 * stops generation before anything is written. MakeSources treats the first node of the sorted
 * list as the root and looks only at the tasks directly beneath it. It rejects a program called
 * twice in one task, a program called from several tasks, repeated instance names in the whole
 * tree, and a task that uses the reserved default name. It then builds a map from task name to its
 * programs, and a visitor walks the tree from the root. SaveAllSources finally writes the
 * collected text.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using SourceGenerator.Domain.Logger;
using SourceGenerator.Infrastructure;
using SourceGenerator.Infrastructure.Project;
using SourceGenerator.Infrastructure.Target;
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;

namespace SourceGenerator.Domain.SourcesGen
{
    internal partial class SourcesGenInternal
    {
        /// <summary>
        /// оновна функція - виклик генератора файлів
        /// </summary>
        /// <exception cref="Exception"></exception>
        public IReadOnlyCollection<SourceFile> MakeSources(ReadOnlyCollection<ProjectNodeInternal> projectLeafs, IReadOnlyDictionary<string, string> enviroment, CancellationToken token)
        {
            ArgumentNullException.ThrowIfNull(projectLeafs);

            // Target is shared state that must be set before this call.
            if (Target == null)
            { throw new WrongTargetException(Properties.Strings.GotTheNullTarget); }

            Logger?.Log(Properties.Strings.SourceGenStarts);


            var projectLeafsSort = SortNodesTasksGoTop(projectLeafs);

            // Without an instanced root node the task list is empty, so the per-task checks below
            // do nothing.
            var projectroot_instanced = projectLeafsSort.FirstOrDefault() as ProjectNodeInternalInstanced;

            var task_not_instanced = projectroot_instanced?.Nodes?
                    .Where(x => x is ProjectNodeInternalTask)
                    .Select(x => x as ProjectNodeInternalTask);

            task_not_instanced ??= Array.Empty<ProjectNodeInternalTask>();

            foreach (var task in task_not_instanced)
            {
                // Nodes that are not instanced, or that have an empty instance name, are left out,
                // so only named calls are compared.
                var found = task.Nodes?.Select(x => (x as ProjectNodeInternalInstanced)?.InstanceName ?? "")?.Where(x => string.IsNullOrEmpty(x) == false) ?? Array.Empty<string>();

                var repeated_name = found.Repeated();

                // Only the first repeated name is reported, together with the task that holds it.
                if (repeated_name.Any()) 
                {
                    throw new SourceGeneratorException(string.Format(Properties.Strings.MultiCallOneProgFromOneTask, repeated_name.First(), task?.InstanceName));
                }
            }


            // Maps each program instance name to the tasks that call it, to find programs that are
            // shared between tasks.
            var prog_used_in_tasks = new Dictionary<string, List<string>>();
            foreach (var task in task_not_instanced)
            {

                foreach(var prg in task?.Nodes?.OfType<ProjectNodeInternalProgramm>() ?? Array.Empty<ProjectNodeInternalProgramm>()) 
                { 
                    // For example, if program P1 sits in tasks T1 and T2, the map gets P1 → [T1,
                    // T2]; the count of 2 then makes the loop below throw with 'T1','T2'.
                    if(prog_used_in_tasks.TryGetValue(prg.InstanceName, out var dic_task))
                    {
                        dic_task?.Add(task?.InstanceName ?? "");
                    }
                    else
                    {
                        prog_used_in_tasks[prg.InstanceName] = new List<string>(1) { task?.InstanceName ?? "" };
                    }
                }
            }

            foreach (var prg in prog_used_in_tasks.Keys)
            { 
                if(prog_used_in_tasks[prg].Count > 1)
                {
                    throw new SourceGeneratorException(string.Format(Properties.Strings.MultiCallOneProgFromManyTasks, prg, $"'{string.Join("','", prog_used_in_tasks[prg])}'"));
                }
            }



            // This check covers every instance in the whole tree, not only the tasks under the
            // root.
            var repeated = VisitHelper.ProjectTreeToListOnInstances(projectLeafs).Repeated();

            if (repeated.Any())
            {
                throw new SourceGeneratorException(Properties.Strings.FoundDubledInstances + ":" + string.Join(",", repeated));
            }

            // ToDictionary throws ArgumentException if two tasks give the same name through
            // GetTaskName. A null entry in the task selection throws WrongTask.
            var prognames =
                ((projectLeafs.FirstOrDefault() as ProjectNodeInternalInstanced)?.Nodes?
                .Where(is_task => is_task is ProjectNodeInternalTask)
                .Select(task => task as ProjectNodeInternalTask)
                .Select(x => (
                    TaskName: SourceGeneratorLeafVisitor.GetTaskName(x ?? throw new SourceGeneratorException(Properties.Strings.WrongTask)),
                    ProgNames: x.Nodes?.Select(z => z as ProjectNodeInternalProgramm)?.Where(k => k != null))
                )
            )?.ToDictionary(t => t.TaskName, t => t.ProgNames);

            prognames ??= new();

            // The default name is kept for programs that sit directly under the root (see the next
            // step), so a task with that name would clash with them.
            if (prognames.ContainsKey(SourceGeneratorLeafVisitor.DefaultTaskName))
            { throw new SourceGeneratorException(string.Format(Properties.Strings.DepricatedTaskName, SourceGeneratorLeafVisitor.DefaultTaskName)); }

            // This value is null when the root has no child nodes.
            prognames[SourceGeneratorLeafVisitor.DefaultTaskName] = ((projectLeafs.FirstOrDefault() as ProjectNodeInternalInstanced)?.Nodes?.Where(x => x is ProjectNodeInternalProgramm).Select(x => x as ProjectNodeInternalProgramm));

            var visitor = new SourceGeneratorLeafVisitor(SortNodesTasksGoTop(projectLeafs), Target, enviroment,
                prognames.AsReadOnly(), token, Logger);


            // VisitAll updates these counters through ref.
            var totalvisitcount = 0;
            var currentvisitcount = 0;
            VisitHelper vh = new(token);
            List<Dictionary<string, string>> sourses = vh.VisitAll(Target ?? throw new WrongTargetException(Properties.Strings.GotTheNullTarget),
            projectLeafsSort.First(), visitor, new List<Dictionary<string, string>>(), enviroment, false,
                ref totalvisitcount, ref currentvisitcount);

            Logger?.Log("Генерация файлов");
            // The token is passed on so that saving can also be cancelled.
            var res = SaveAllSources(sourses, enviroment, token);
            return res;
        }

        /// <summary>
        /// Matches a define tag whose name starts with a letter or underscore and has at least two
        /// characters, because of the +. For example, "{#define %AB% 5}" matches but "{#define %A%
        /// 5}" does not.
        /// </summary>
        [GeneratedRegex(@"\{\#define\ \%[A-Za-z_]([A-Za-z0-9_])+\%\ [^}]+\}")]
        internal static partial Regex RegExTagDefine();

        /// <summary>
        /// Matches a tag between percent signs that may hold letters, digits, underscores and
        /// parentheses, such as "%X(1)%".
        /// </summary>
        [GeneratedRegex(@"%[a-zA-Z0-9_\(\)]+%")]
        private static partial Regex RegExTagInPercent();

        /// <summary>
        /// Picks the internal node type from the runtime type of the public node; any type not
        /// listed throws UnknowTypeOfProjectNode. The parent stays null for a root.
        /// </summary>
        private static ProjectNodeInternal ProjectNodeToProjectNodeInternal(ProjectNodeContainer sourceNode, ProjectNodeInternal parent = null)
        {
            ProjectNodeInternal res = sourceNode switch
            {
                ProjectNodeTask x => new ProjectNodeInternalTask(x, int.MaxValue, parent),
                ProjectNodeStandart x => new ProjectNodeInternalStandard(x, int.MaxValue, parent),
                ProjectNodePassiveComponent x => new ProjectNodeInternalStandartInstanceless(x, int.MaxValue, parent),
                ProjectNodeProgram x => new ProjectNodeInternalProgramm(x, int.MaxValue, parent),
                ProjectNodePOU x => new ProjectNodeInternalFileSource(x, int.MaxValue, parent),
                _ => throw new SourceGeneratorException(Properties.Strings.UnknowTypeOfProjectNode)
            };
            return res;
        }

        internal static IReadOnlyCollection<PropertyDataForOneChannel> ProjectNodePropertiesToProjectNodeInternalProperties(IReadOnlyCollection<BaseProperty> Properties)
        {
            // A null input gives null, not an empty list; otherwise each property becomes a
            // PropertyDataForOneChannel in a read-only list.
            if (Properties == null) { return null; }
            return PropertyToPropertyInternal.ToInternal(Properties);
        }
    }
}
