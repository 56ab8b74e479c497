/*
 * Generates target source files from per-component section dictionaries. SaveAllSources first
 * stores link maps and ascending and descending key-to-values maps on the instance. It then
 * processes every component with a code section in parallel: it resolves the matching target leaf
 * and template, applies the per-leaf templates, fills each %name% placeholder from component
 * values or running counters, and rejects output that still has tags. Built-in target sources and
 * binary files are appended after all component files. The static helpers join section values,
 * wrap long comma lists, and prune and reorder the project node tree, while CheckCorrectTarget
 * rejects repeated channel ids.
 */
using SourceGenerator.Domain.Logger;
using SourceGenerator.Domain.ProjectExtentions;
using SourceGenerator.Domain.Templates;
using SourceGenerator.Domain.Templates.Renos;
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Infrastructure.Target;
using SourceGenerator.Infrastructure.Project;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using static System.Text.RegularExpressions.Regex;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Immutable;

namespace SourceGenerator.Domain.SourcesGen
{
    /// <summary>
    /// Бизнесс логика про Исходники
    /// </summary>
    internal partial class SourcesGenInternal
    {
        /// <summary>
        /// Расширенная версия Aggregate для List<Dictionary<,>>
        /// </summary>
        /// <param name="CodeSections">Кусок кода, в котором нужно совершить поиск нужного нам куска кода.</param>
        /// <param name="section4split">Имена строк-разделителей. Группа строк которая ничего не значит, но нужная для разделения</param>
        /// <param name="delimeter">Разделитель в виде строки</param>
        /// <param name="needLastDelim">Если true, разделитель в конце результата остается, 
        /// а если false он отбрасывается.</param>
        /// <returns>Найденная строка</returns>
        internal static string AskSplittedSection(IEnumerable<Dictionary<string, string>> CodeSections,
            IEnumerable<string> section4split, string delimeter = "", bool needLastDelim = false,
            bool needRevese = false, bool doItOnce = false, CancellationToken cancellationToken = default)
        {
            // A component contributes only if it has every key in section4split; its values are
            // joined, each followed by the delimiter, and appended. Example: components {a:1,b:2}
            // and {a:3} with keys a,b and delimiter "," give "1,2," from the first and nothing
            // from the second, because b is missing. After the last delimiter is cut, the result
            // is "1,2".
            var dyn_formator = "";
            var TempValue = "";
            // needRevese walks the components from last to first, so with doItOnce the last
            // component holding all keys wins instead of the first.
            var toSearchList = !needRevese ? CodeSections : CodeSections.Reverse();
            foreach (var item in toSearchList)
            {
                var success = true;
                foreach (var itemInner in section4split)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (item.TryGetValue(itemInner, out var val))
                    {
                        TempValue += val + delimeter;
                    }
                    else
                    {
                        // A missing key marks this component as failed, but the remaining keys are
                        // still looped over before its text is thrown away.
                        success = false;
                    }
                }
                if (success)
                {
                    dyn_formator += TempValue;
                    // doItOnce stops after the first component that has all keys; later components
                    // are not looked at.
                    if (doItOnce)
                        break;
                }
                // The text is reset on both outcomes, so text from a component that lacked a key
                // never leaks into the next one.
                TempValue = "";
            }

            // Only the single trailing delimiter is trimmed; the delimiters between components
            // stay. With an empty delimiter the range [..^0] returns the whole string.
            if (dyn_formator.Length == 0 || needLastDelim)
            {
                return dyn_formator;
            }
            else
            {
                return dyn_formator[..^delimeter.Length];
            }
        }


        /// <summary>
        /// Matches a {#num_of(%...%)} tag whose body is one or more word characters, parentheses,
        /// square or angle brackets or plus signs, optionally followed by $ before %)}.
        /// </summary>
        [GeneratedRegex(@"\{\#num_of\(\%([\(\w)+[\]]|[\<(\w_)+\>])+(\$)?\%\)\}")]
        private static partial Regex NumOfRegExp();

        /// <summary>
        /// Uses the same body rules as NumOfRegExp, for a {#sum_of(%...%)} tag.
        /// </summary>
        [GeneratedRegex(@"\{\#sum_of\(\%([\(\w)+[\]]|[\<(\w_)+\>])+(\$)?\%\)\}")]
        private static partial Regex SumOfRegExp();


        /// <summary>
        /// Acts as the last guard on a generated file. A leftover %...% tag is reported before a
        /// leftover caret tag, and either one aborts generation with the file name in the message.
        /// </summary>
        private static void CheckHasReplacedTags(string filename, string src)
        {
            var percentTagCheck = RegExTagInPercent().Match(src);
            if (percentTagCheck.Success)
            {
                throw new SourceGeneratorException(string.Format(Properties.Strings.ErrorNotFullReplacedTags,
                   percentTagCheck.Value, filename));
            }

            var caretTag = SourceGeneratorLeafVisitor.CaretTag().Match(src);
            if (caretTag.Success)
            {
                throw new SourceGeneratorException(string.Format(Properties.Strings.ErrorNotFullReplacedTags,
                  caretTag.Value, filename));
            }
        }

        /// <summary>
        /// Groups the variable links declared in section_name across all components by the task
        /// they come from. Each component's section holds a JSON array of VariableLinkInfo.
        /// Components without the section are skipped, a JSON null adds nothing, and invalid JSON
        /// throws JsonException. Links keep component order inside each group, and duplicates are
        /// kept.
        /// </summary>
        internal static Dictionary<string, List<VariableLinkInfo>> Links2TaskDictionary(string section_name, List<Dictionary<string, string>> AllComponentsSectionsList, CancellationToken token = default)
        {
            var res = new Dictionary<string, List<VariableLinkInfo>>();
            foreach (var item in AllComponentsSectionsList ?? Enumerable.Empty<Dictionary<string, string>>())
            {
                token.ThrowIfCancellationRequested();

                List<VariableLinkInfo>? linkTasks = new();
                if (item.TryGetValue(section_name, out string val))
                {
                    linkTasks.AddRange(JsonSerializer.Deserialize<List<VariableLinkInfo>>(val)?.AsEnumerable() ?? Array.Empty<VariableLinkInfo>());
                    foreach (var link in linkTasks ?? Enumerable.Empty<VariableLinkInfo>())
                    {
                        if (res.TryGetValue(link.FromTaskName, out var value))
                        {
                            // Appending to the existing list keeps earlier links from the same
                            // source task ahead of this one.
                            res[link.FromTaskName]?.Add(link);
                        }
                        else
                        {
                            res[link.FromTaskName] = new() { link };
                        }
                    }
                    linkTasks?.Clear();
                }
            }
            return res;
        }

        /// <summary>
        /// Builds a key-to-values map over all components. Every non-empty value of a key is
        /// collected in component order, or from the last component back when isAscent is false.
        /// Example: ascending over {a:"1"} and {a:"3", b:""} gives a → [1,3]; b is left out because
        /// its only value is empty.
        /// </summary>
        internal static IReadOnlyDictionary<string, IEnumerable<string>> TransformComponentSections2SortedDictionary(List<Dictionary<string, string>> AllComponentsSectionsList,
            bool isAscent, CancellationToken token = default)
        {
            var res = new Dictionary<string, IEnumerable<string>>();
            var projOrdered = !isAscent ? (AllComponentsSectionsList ?? Enumerable.Empty<Dictionary<string, string>>()).Reverse()
                : AllComponentsSectionsList ?? Enumerable.Empty<Dictionary<string, string>>();
            foreach (var item in projOrdered)
            {
                foreach (var key in item.Keys)
                {
                    token.ThrowIfCancellationRequested();
                    if (!string.IsNullOrEmpty(item[key]))
                    {
                        // Concat builds a lazy chain, so each value list is only walked when it is
                        // read.
                        if (res.TryGetValue(key, out var array))
                            res[key] = res[key].Concat(new[] { item[key] });
                        else
                            res[key] = new List<string> { item[key] }.AsEnumerable<string>();
                    }
                }
            }
            // Iterates over a copy of the keys because entries are removed inside the loop. A key
            // "x$" is folded into "x": the values of "x" come first, then those of "x$", and "x$"
            // is dropped.
            foreach (var item3 in new List<string>(res.Keys))
            {
                if (res.TryGetValue(item3 + "$", out IEnumerable<string>? valuesAdditional))
                {
                    res[item3] = res[item3].Concat(valuesAdditional);
                    res.Remove(item3 + "$");
                }
                var counter = 0;
                // A key with '$' after its first character that does not start with "origin." gets
                // the part before its first '$' as a base name. Keys that begin with '$' get no
                // base name and are left alone.
                var commonNameWithoutSubscript = (item3.IndexOf('$') > 0 && item3.IndexOf('$') < item3.Length) && !item3.StartsWith("origin.") ? item3[..item3.IndexOf('$')] : "";
                while (commonNameWithoutSubscript.Length > 0)
                {
                    token.ThrowIfCancellationRequested();
                    // Walks base$0, base$1 and so on, removing each until an index is missing.
                    // Only base$0 can seed the base key, and only when the base has no values yet;
                    // later indices are dropped without merging. Example: {"x$0":[a], "x$1":[b]}
                    // with no "x" ends as {"x":[a]}.
                    if (res.TryGetValue(commonNameWithoutSubscript + "$" + counter, out IEnumerable<string>? addedList))
                    {
                        if (!res.TryGetValue(commonNameWithoutSubscript, out var array))
                            res[commonNameWithoutSubscript] = addedList ?? Array.Empty<string>();
                        res.Remove(commonNameWithoutSubscript + "$" + counter);
                        counter += 1;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            // AsReadOnly wraps this same dictionary rather than copying it.
            return res.AsReadOnly();
        }


        /// <summary>
        /// Сохраняет все Исходники - файлы <see cref="SourceFile"/> для проектируемой установки в одну папку
        /// </summary>
        /// <exception cref="SourceGeneratorException"></exception>
        /// <exception cref="WrongTargetException"></exception>
        internal IReadOnlyCollection<SourceFile> SaveAllSources(List<Dictionary<string, string>> AllComponentsSectionsList,
            IReadOnlyDictionary<string, string> enviroment, CancellationToken token)
        {
            // The dest_path value is written into the TheDestPath member through the out argument.
            // A null environment or an absent key stops generation before any work is done.
            if (!(enviroment?.TryGetValue("dest_path", out TheDestPath) ?? false))
            {
                throw new SourceGeneratorException(string.Format(Properties.Strings.NotFoundRequredEnvKey, "dest_path"));
            }
            if (Target == null)
            {
                throw new WrongTargetException();
            }
            ArgumentNullException.ThrowIfNull(AllComponentsSectionsList, "AllComponentsSectionsList");
            // Holds the counter and path state for filling placeholders. Each template fill starts
            // from an immutable snapshot of this map, so counters advanced while filling one file
            // do not carry over to the next.
            var actual_keys = new Dictionary<string, string>() { { "path_to_file", "" } }; // ключ и файл-источник для него.
            string debugFlag = null;
            enviroment?.TryGetValue("debug", out debugFlag);
            // Debug is on only for the exact string "1"; a missing key gives null, which counts as
            // off.
            var debug = (debugFlag ?? "") == "1";
            var res = new List<SourceFile>();

            // These maps are stored on the instance before the parallel loop starts, so they are
            // complete before any template is applied; each call replaces the previous values.
            Task2listOfInputVariablesAtAll = Links2TaskDictionary("linkvars_input", AllComponentsSectionsList, token: token);
            Task2listOfOutputVariablesAtAll = Links2TaskDictionary("linkvars_output", AllComponentsSectionsList, token: token);

            // Both orderings are kept: the ascending map lists values in component order, and the
            // descending one starts from the last component.
            AscendedSortedSectionsDictionary = TransformComponentSections2SortedDictionary(AllComponentsSectionsList, true, token);
            DescendedSortedSectionsDictionary = TransformComponentSections2SortedDictionary(AllComponentsSectionsList, false, token);

            // The section engine of PrepareFillTasksAndProgramms (.SectionEngine.cs) writes the files: it expands
            // the {%...%} markers of every component section and of the target's sources, and
            // copies the binary files, into SourceFilesList. It runs on the thread pool, so a
            // caller's synchronization context cannot block the wait.
            Task.Run(() => PrepareFillTasksAndProgramms(AllComponentsSectionsList, enviroment, token).AsTask(), token).GetAwaiter().GetResult();
            Logger?.Log(Properties.Strings.SrcGenComplete);
            return SourceFilesList;
#if SAVE_SOURCES_BY_LEAF_TEMPLATES
            // The former back end, left out of the build: it files each component's "code" lines
            // through per-leaf templates (Domain.Templates), a subsystem this code base lacks.

            Logger?.Log(@"Сохраненение всех файлов внутри code секций которые привязаны были созданы в проекте");
            // The bag is shared by all parallel workers below. ConcurrentBag keeps no order, so
            // the final list is not in component order. Each Parallel.ForEachAsync is blocked on
            // with Wait(token), which waits until every item is done and rethrows worker failures
            // wrapped in AggregateException.
            var parallelListOfSources = new ConcurrentBag<SourceFile>();
            // тут проходит повтор по лису а не по реду потому, что все файлы всегда распознаются по счету.
            Parallel.ForEachAsync(AllComponentsSectionsList, async (component_path, token) =>
            {
                // Only components with a "code" section produce files; its value names the
                // resource that is resolved in the target tree.
                if (component_path.TryGetValue("code", out string dest_path))
                {
                    // The target tree entry is chosen by calling IsDuoOf on the whole component
                    // dictionary; the first match wins.
                    var leafAndTemplates = Target.TargetTree.FirstOrDefault(x => x.Leaf.IsDuoOf(component_path));
                    // A non-empty code path is redirected to the in-target destination when the
                    // leaf has an interface-only file and its template does not ask for its own
                    // save path for this component.
                    if (dest_path != null
                        && dest_path != ""
                        && !(leafAndTemplates.Template?.DemandPersonalSavePath(dest_path, component_path) ?? false)
                        && leafAndTemplates.Leaf.HasInterfaceOnlyFile)
                    {
                        dest_path = TargetTemplate.InTargetDestPath;
                    }
                    // theLeaf is resolved from the path before the next line replaces the path
                    // with the resource's component code. theLeaf later decides whether per-leaf
                    // templates are applied.
                    TargetLeaf? theLeaf = leafAndTemplates.getTheDependResource(dest_path);
                    dest_path = leafAndTemplates.getTheDependResource(dest_path).Component?.Code ?? "";
                    leafAndTemplates.Template?.UpdateDestSourcePath(ref dest_path, dest_path, component_path);
                    // Line sections are the keys containing "&line", sorted by the integer after
                    // it; a non-integer suffix makes int.Parse throw. The query is lazy, so it is
                    // evaluated again, with the same renaming, each time it is enumerated below.
                    var allLines = component_path.Where(x => x.Key.Contains("&line"))
                        .OrderBy(key => int.Parse(key.Key.Split("&line")[1]))
                        .Select(x =>
                    {
                        // A key that starts with "cmd" plus two digits and "_", or with "cmd_", is
                        // renamed to the rest of the key. Example: "cmd01_init&line2" becomes
                        // "init&line2". A key that doesn't match, or whose rest is "999", keeps
                        // its name.
                        var rename = Match(x.Key, @"^(cmd)([0-9]{2}\_|\_)(?<line_name>.+)(end)*$").Groups["line_name"].Value;
                        if (rename != "999" && rename != "")
                        {
                            return new KeyValuePair<string, string>(rename, x.Value);
                        }
                        else
                        {
                            return x;
                        }
                    });
                    // Each line is paired with its whole component so that the parallel worker can
                    // read the template list and the other values of that component.
                    var kvpForParallel = allLines
                        .Select(x =>
                    {
                        return new KeyValuePair<Dictionary<string, string>, string>(component_path, x.Key);
                    });
                    // The ContainsKey test looks at the component, so it passes for every line or
                    // for none. The template-list and leaf-template lines themselves are skipped.
                    Parallel.ForEach(kvpForParallel
                        .Where(x => x.Key.ContainsKey(Properties.Strings.template_for_every_leaf_in_list)
                        && x.Value != Properties.Strings.template_for_every_leaf_in_list + "$" && x.Value != Properties.Strings.section_in_leaf_template), kvp =>
                    {
                        var TemplateList = kvp.Key[Properties.Strings.template_for_every_leaf_in_list];
                        if (!string.IsNullOrEmpty(TemplateList))
                        {
                            // Template names are comma-separated and handled in parallel; empty
                            // entries, such as one left by a trailing comma, are ignored.
                            Parallel.ForEach(TemplateList.Split(','), templateName =>
                            {
                                var dest_path_line = leafAndTemplates.getTheDependResource(kvp.Value);
                                if (!string.IsNullOrEmpty(templateName))
                                {
                                    // The pattern is anchored at both ends, so only a name that is
                                    // wholly "{key}" is replaced, by the component's value for key
                                    // or by "" when the component lacks it. Example: "{driver}"
                                    // with driver = "spi" becomes "spi". A key that resolves to no
                                    // template aborts with SourceGeneratorException.
                                    foreach (Match item in Matches(templateName, @"^([\{])(?<theDepend>.+)([\}])$", RegexOptions.IgnoreCase))
                                    {
                                        string groupKey = item.Groups["theDepend"].Value;
                                        var depended = leafAndTemplates.getTheDependResource(groupKey);
                                        if (depended.Template is null)
                                        {
                                            // нет идеи как искать переменную среди всех компонентов для которых возможно нужно будет вставить шаблонное подключение внешних библиотек от данного компонента 
                                            throw new SourceGeneratorException($"For target, which tags inside hljtarget.json you was using. Key-Name: {groupKey} 'not found'");
                                        }
                                        var templateNameData = kvp.Key.Where(x => x.Key == groupKey).Select(x => x.Value).FirstOrDefault("");
                                        templateName = templateName.Replace(item.Value, templateNameData);
                                    }
                                    foreach (Match item in Matches(templateName, @"^([\$])(?<theDepend>.+)([\$])$", RegexOptions.IgnoreCase))
                                    {
                                        if(!kvp.Value.Contains("source_link") || kvp.Value != "source_link-80$" && kvp.Value != "source_link80$" && kvp.Value != "source_link100$" && kvp.Value != "source_link100-80$"
                                            && kvp.Value != "source_link-80" && kvp.Value != "source_link80" && kvp.Value != "source_link100" && kvp.Value != "source_link100-80")
                                        {
                                            continue;
                                        }
                                        string transmissionTag = "|" + item.Groups["theDepend"].Value;
                                        var depended = leafAndTemplates.getTheDependResource(dest_path_line.Component?.Code);
                                        if (depended.Template is null)
                                        {
                                            // нет идеи как искать переменную среди всех компонентов для которых возможно нужно будет вставить шаблонное подключение внешних библиотек от данного компонента 
                                            throw new SourceGeneratorException($"For target, which tags inside hljtarget.json you was using. Key-Name: {transmissionTag} 'not found'");
                                        }
                                        var templateNameData = kvp.Key.Where(x => x.Key == transmissionTag).Select(x => x.Value).FirstOrDefault("");
                                        templateName = templateName.Replace(item.Value, templateNameData).Replace("|", "");
                                    }
                                    // A name that became empty after substitution, or a leaf
                                    // without code, ends only this worker; the other template
                                    // names keep running.
                                    if (string.IsNullOrEmpty(templateName))
                                    {
                                        return;// mustn't be forget about continue of work
                                    }
                                    if (string.IsNullOrEmpty(theLeaf.Component?.Code))
                                    {
                                        return; // mustn't be forget about continue of work
                                    }
                                    // The substituted name is resolved with the second argument
                                    // set to true, and its template is applied to the component
                                    // under the in-target destination path.
                                    leafAndTemplates.getTheDependResource(templateName, true).Template?.ApplyTemplate2Leaf(component_path, TargetTemplate.InTargetDestPath, debug || Target.HasDebugProperty());
                                }
                            });
                        }
                    });
                    // Every remaining line becomes one SourceFile named after its key, renamed or
                    // not. The line's value picks the resource whose template text is filled.
                    parallelListOfSources.AddRange(allLines
                        .Where(x => x.Key != Properties.Strings.template_for_every_leaf_in_list && x.Key != Properties.Strings.template_for_every_leaf_in_list + "$" && x.Key != Properties.Strings.section_in_leaf_template)
                        .Select(kvp =>
                        {
                            /// Каждое имя переменной из списка (Список все переменные, которые нужно заменить на значение), 
                            /// указанонго в списке переменных с именем kvp.Key, заменяется на 
                            /// значение из связанного компонента с именем переменной kvp.Value. 
                            /// (kvp.Value также является списком переменных)
                            var template = leafAndTemplates.getTheDependResource(kvp.Value);
                            // Both calls run before SourcesTemplate is read below, so the
                            // placeholder pass sees whatever they change in the template.
                            template.Template?.ApplyTemplate2Leaf(component_path, TargetTemplate.InTargetDestPath, debug || Target.HasDebugProperty());
                            template.Template?.UpdateTemplate2LeafProperties(component_path.GetPropertiesFromWhole(), kvp.Value);
                            // замена переменных в шаблоне немедля при каждом обращении на конкретные значения, которые были нанесены на список kvp.Key
                            var source = Matches(template.Template?.SourcesTemplate ?? "", @"\%(\<(path\_to\_folder)\>)?(?<variable>[\w\$\.]+)\%")
                                .Aggregate(new { res = template.Template?.SourcesTemplate, actual_keys = actual_keys.ToImmutableDictionary() }, (bulk, MatchVar) =>
                                {
                                    // A placeholder is either %name% or %<path_to_folder>name%,
                                    // and the name may hold word characters, '$' and '.'. The
                                    // folder form is replaced with path_to_file minus its file
                                    // name. Example: "src/drv/uart.c" gives "src/drv/", and an
                                    // empty path gives "".
                                    if (MatchVar.Groups[1].Value == "<path_to_folder>")
                                    {
                                        bulk = new
                                        {
                                            // if path_to_file hasn't folders send ""
                                            res = bulk.res.Replace(MatchVar.Value, (dest_path[..^Path.GetFileName(dest_path).Length])),
                                            // it's mutable state and we can control it. It's always length = 1
                                            actual_keys = bulk.actual_keys,
                                        };
                                    }
                                    else
                                    {
                                        // A name that is not a counter key is replaced straight
                                        // from the component. The counter forms checked are the
                                        // name as is, with '_' turned to '.' plus ':', or with '$'
                                        // appended. Lookup tries the exact key first, then the key
                                        // with '_' turned to '.' plus '$', and otherwise uses "".
                                        // Example: %uart_speed% tries "uart_speed", then
                                        // "uart.speed$".
                                        if (!bulk.actual_keys.Keys.Contains(MatchVar.Groups["variable"].Value) && !bulk.actual_keys.Keys.Contains(MatchVar.Groups["variable"].Value.Replace('_', '.') + ':') && !bulk.actual_keys.Keys.Contains(MatchVar.Groups["variable"].Value + '$'))
                                        {
                                            bulk = new
                                            {
                                                // it's immeditial state
                                                res = bulk.res.Replace(MatchVar.Value, component_path.TryGetValue(MatchVar.Groups["variable"].Value, out string valRepl) ? valRepl :
                                                /// если ключ-значение для "фиктивного" компонента (на который ссылается компонент, не лист, а компонент, и через строку oop_component_name)
                                                /// а также если в параметрах компонента не содержится знака "$" вида opp_component_name - имя "абстрактного" компонента.
                                                /// Это значит что экземпляров таких компонентов может быть любое положительное количество
                                                (component_path.TryGetValue(MatchVar.Groups["variable"].Value.Replace('_', '.') + '$', out valRepl)) ? valRepl : ""),
                                                actual_keys = bulk.actual_keys,
                                            };
                                        }
                                        else
                                        {
                                            /// путь в дерево ордерном листе
                                            var actual_key = getActual_Key(bulk.actual_keys.Keys,
                                            MatchVar.Groups["variable"].Value,
                                            out int CountOfZeros);
                                            // For a counter placeholder, the value of the key
                                            // found by getActual_Key is written into the text.
                                            // When no key is found, the component's dotted '$'
                                            // value is used, or "".
                                            var replacement = actual_key != null ? bulk.actual_keys[actual_key] :
                                            component_path.TryGetValue(MatchVar.Groups["variable"].Value.Replace('_', '.') + '$', out string valRepl) ? valRepl : "";
                                            var newActuals = bulk.actual_keys;
                                            if (!(actual_key is null))
                                            {
                                                // The found key is emptied, and the key shortened by
                                                // CountOfZeros characters gets the written value
                                                // plus one, so the next placeholder of this kind
                                                // reads the next number. Example: a replacement of
                                                // "2" stores "3". A non-numeric value makes
                                                // int.Parse throw.
                                                newActuals = bulk.actual_keys.SetItem(actual_key, "").SetItem(actual_key[..^CountOfZeros], (int.Parse(replacement) + 1).ToString());
                                            }
                                            else
                                            {
                                                ///замена ключа-имени c . на _ 
                                                var keyByType = MatchVar.Groups["variable"].Value.Replace('_', '.') + ':';
                                                // A typed counter, which is the dotted name with ':'
                                                // appended, is incremented on every such
                                                // placeholder.
                                                if (newActuals.ContainsKey(keyByType))
                                                {
                                                    newActuals = newActuals.SetItem(keyByType, (int.Parse(newActuals[keyByType]) + 1).ToString());
                                                }
                                                var actual_keyByEx = getActual_Key(newActuals.Keys,
                                                MatchVar.Groups["variable"].Value + '$',
                                                out CountOfZeros);
                                                // The '$' form is looked up as another counter. Its
                                                // shortened key holds the count and is set to the
                                                // count plus one in the state carried forward.
                                                int replacementCount = actual_keyByEx != null ? int.Parse(newActuals[actual_keyByEx[..^CountOfZeros]]) : 0;
                                                var newActualsByEx = newActuals;
                                                if (!(actual_keyByEx is null))
                                                {
                                                    newActualsByEx = newActuals.SetItem(actual_keyByEx[..^CountOfZeros], (replacementCount + 1).ToString());
                                                    newActuals = newActuals.SetItem(actual_keyByEx, (replacementCount + 1).ToString());
                                                }
                                                newActuals = newActualsByEx;
                                            }
                                            // string.Replace swaps every occurrence of the matched
                                            // text at once, so a later match with the same text
                                            // has nothing left to replace, although its counter
                                            // step still runs.
                                            bulk = new
                                            {
                                                // it's mutable state and we can control it. It's always length = 1
                                                res = bulk.res.Replace(MatchVar.Value, replacement),
                                                actual_keys = newActuals,
                                            };
                                        }
                                    }
                                    // RemoveFromOrigins receives every matched variable name,
                                    // whichever branch replaced it.
                                    template.Template?.RemoveFromOrigins(MatchVar.Groups["variable"].Value);
                                    return bulk;
                                }).res ?? "";
                            // A null SourcesTemplate yields "" here. The leftover-tag check then
                            // runs on the filled text and throws for the whole generation, naming
                            // the line key.
                            CheckHasReplacedTags(kvp.Key, source);
                            return new SourceFile(kvp.Key, source, dest_path);
                        }));
                }
            }).Wait(token);
            Logger?.Log(@"Сохранение Исходных Кодов тех что встроены в таргет");
            // Target sources are added only after all component files are done. Null entries are
            // skipped, and each DestPath is placed under the in-target destination.
            Parallel.ForEachAsync(Target.SourceCodes.Keys,
                async (string Code, CancellationToken token) =>
                    {
                        if (Target.SourceCodes[Code] != null)
                        {
                            var vs = Target.SourceCodes[Code];
                            ArgumentNullException.ThrowIfNull(vs);
                            parallelListOfSources.Add(new()
                            {
                                Content = vs.Content,
                                DestPath = Path.Combine(TargetTemplate.InTargetDestPath, vs.DestPath),
                                Name = vs.Name,
                            });
                        }
                    }).Wait(token);
            Logger?.Log(@"Сохранение файлов константных таргета - bin файлов");
            // Binary files are stored by name, with their raw content, directly in the in-target
            // destination.
            Parallel.ForEachAsync(Target.BinContent,
                async (SourceCode, _) => parallelListOfSources.Add(new()
                {
                    Name = SourceCode.Key,
                    DestPath = TargetTemplate.InTargetDestPath,
                    BinContent = SourceCode.Value,
                })).Wait(token);
            // res is filled only here, from the bag, so it holds component files, built-in sources
            // and binaries in no guaranteed order.
            res.AddRange(parallelListOfSources.ToList());
            Logger?.Log(Properties.Strings.SrcGenComplete);
            return res.AsReadOnly();
#endif
        }


        /// <exception cref="ArgumentNullException"></exception>
        internal static string FormatByLengthOnSemma(string LongInputString)
        {
            // Wraps a long comma-separated string. Each piece runs up to the first comma at or
            // after position 80, keeps that comma, and is followed by a newline. Null or empty
            // input throws ArgumentNullException.
            if (string.IsNullOrEmpty(LongInputString))
            {
                throw new ArgumentNullException(nameof(LongInputString));
            }
            var prettyfied = "";

            while (LongInputString.Length > 0)
            {
                // Example: 100 characters with commas at 50 and 90 give characters 0 to 90 plus
                // '\n', then the last 9 characters unchanged, since no comma follows them. Input
                // of 80 characters or fewer is returned as is, and commas before position 80 never
                // cause a break.
                var indexLastComma = Math.Min(80, LongInputString.Length);
                for (; indexLastComma < LongInputString.Length && LongInputString[indexLastComma] != ','; ++indexLastComma) ;
                if (indexLastComma >= LongInputString.Length)
                {
                    prettyfied += LongInputString;
                    break;
                }
                prettyfied += LongInputString[..(indexLastComma + 1)] + '\n';
                LongInputString = LongInputString[(indexLastComma + 1)..];
            }
            return prettyfied;
        }


        /// <summary>
        /// Recursively collects program nodes whose parent is a task. The direct children of
        /// currentRoot come first, then the results of the same search inside every child. A child
        /// that is not an instanced node becomes null through the as cast and contributes nothing.
        /// </summary>
        internal static IEnumerable<ProjectNodeInternalProgramm> ProgramsAtTasks(ProjectNodeInternalInstanced currentRoot)
        {
            return (currentRoot?.Nodes?.AsEnumerable<ProjectNodeInternal>().Where(x => x.Parent is ProjectNodeInternalTask
            && x is ProjectNodeInternalProgramm).Select(x => x as ProjectNodeInternalProgramm) ?? Array.Empty<ProjectNodeInternalProgramm>()) // первый уровень - те, что в пределах задач 
            .Concat(currentRoot?.Nodes?.SelectMany(z => ProgramsAtTasks(z as ProjectNodeInternalInstanced)) ?? Array.Empty<ProjectNodeInternalProgramm>()); // вложенные уровни 
        }

        /// <summary>
        /// Changes the tree in place. At each level the children are replaced by a filtered set,
        /// then every child is processed the same way, and the same root is returned.
        /// </summary>
        internal static ProjectNodeInternal RemoveProgramsWithoutOwnerTask(IEnumerable<ProjectNodeInternalProgramm> ProgramsAtTasks, ProjectNodeInternalInstanced currentRoot)
        {
            // A child is dropped only if it is a program, its parent is not a task, and the same
            // object by reference is in ProgramsAtTasks. Every other non-null child is kept.
            var newRoots = (currentRoot?.Nodes?.Where(x =>
                 !(x is ProjectNodeInternalProgramm &&
                  !(x.Parent is ProjectNodeInternalTask)
                && ProgramsAtTasks.Any(y => y == x)))
                .Select(y => y) ?? Array.Empty<ProjectNodeInternal>()) // фильтр
                                                                                       .Where(z => z != null);
            // SetNodes receives a lazy query over the old children; the recursion then walks
            // whatever Nodes returns after that call.
            currentRoot?.SetNodes(newRoots ?? Array.Empty<ProjectNodeInternal>()); // заменяем на новые корни. Перезаписываем children у корнев
            var temp = currentRoot?.Nodes ?? Array.Empty<ProjectNodeInternal>();
            foreach (var item in temp)
            {
                RemoveProgramsWithoutOwnerTask(ProgramsAtTasks, item as ProjectNodeInternalInstanced);
            }
            return currentRoot;
        }

        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="SourceGeneratorException"></exception>
        internal static IReadOnlyCollection<ProjectNodeInternal> SortNodesTasksGoTop(IReadOnlyCollection<ProjectNodeInternal> projectLeafs)
        {
            // Only the first element of projectLeafs is used, and it must be a standard node,
            // otherwise SourceGeneratorException is thrown.
            if (projectLeafs == null || projectLeafs.Count == 0)
            {
                throw new ArgumentException(null, nameof(projectLeafs));
            }
            var standard = projectLeafs.FirstOrDefault() as ProjectNodeInternalStandard ?? throw new SourceGeneratorException(Properties.Strings.UnknowTypeOfProjectNode);
            // The programs are collected from the same standard root before pruning, and the
            // pruning then changes that root in place.
            var RemoveProgramsWithoutOwnerTask_res = RemoveProgramsWithoutOwnerTask(ProgramsAtTasks(standard), standard);
            if (RemoveProgramsWithoutOwnerTask_res?.GetType() != typeof(ProjectNodeInternalStandard)) throw new SourceGeneratorException(Properties.Strings.UnknowTypeOfProjectNode);
            var res = (ProjectNodeInternalStandard)RemoveProgramsWithoutOwnerTask_res;
            // A new standard node copies Id and Properties from the pruned root, and "::nonono" is
            // used when there is no instance name. OrderBy on a bool puts false before true, so
            // non-task children come first and task children after them, each group keeping its
            // order.
            return new List<ProjectNodeInternal>() { new ProjectNodeInternalStandard()
            {
                Id = res.Id,
                Properties = res.Properties,
                InstanceName = (projectLeafs.FirstOrDefault() as ProjectNodeInternalInstanced)?.InstanceName ?? "::nonono",
                Nodes = res.Nodes?.OrderBy(x => x is ProjectNodeInternalTask).AsEnumerable()
            } }.AsReadOnly();
        }

        /// <summary>
        /// Within one IO configuration of a target leaf, channel ids must be unique across
        /// ChannelData and HiddenChannelData together. The same id in two different configurations
        /// is allowed. A null target or null lists leave nothing to check.
        /// </summary>
        internal void CheckCorrectTarget()
        {
            foreach (var item in Target?.TargetTree ?? Array.Empty<TargetLeafAndTemlates>())
            {
                foreach (var item2 in item.Leaf?.Component.IOConfiguration ?? Array.Empty<Cio_configuration>())
                {
                    // The list is reset for each configuration, which limits the check to one
                    // configuration.
                    var existedChanelInThisLine = new List<int>();
                    // защита от дублирования индексов на стадии обработки таргет файла 
                    // начало
                    foreach (var item3 in item2.ChannelData ?? Array.Empty<ChannelData>())
                    {
                        var channalIndex = item3.Id;
                        // Example: ChannelData ids 1 and 2 plus HiddenChannelData id 2 throw on
                        // the hidden 2. The message gets the id twice and the component name, or a
                        // fallback name.
                        if (existedChanelInThisLine.Contains(channalIndex))
                        {
                            throw new SourceGeneratorException(string.Format(Properties.Strings.HasDoubledChannalIndex, channalIndex,
                                 item3.Id, item.Leaf?.Component?.Name ?? Properties.Strings.UnknownComponentName));
                        }
                        else {
                            existedChanelInThisLine.Add(channalIndex);
                        }
                    }
                    foreach (var item3 in item2.HiddenChannelData ?? Array.Empty<ChannelData>())
                    {
                        var channalIndex = item3.Id;
                        if (existedChanelInThisLine.Contains(channalIndex))
                        {
                            throw new SourceGeneratorException(string.Format(Properties.Strings.HasDoubledChannalIndex, channalIndex,
                                 item3.Id, item.Leaf?.Component?.Name ?? Properties.Strings.UnknownComponentName));
                        }
                        else
                        {
                            existedChanelInThisLine.Add(channalIndex);
                        }
                    }
                    // конец 
                }
            }
        }
    }
}
