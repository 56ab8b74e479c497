/*
 * Turns one template section into controller source text, choosing the source of the text from
 * flags on the section description. The text can come from linked child components, from programs
 * or tasks in one task, or from a single variable's channel data and its instance's code sections.
 * Otherwise it comes from plain code sections, gathered uniquely, once, upward or downward. Each
 * code section is a dictionary from section name to text, and keys such as instance_name,
 * task_name, parent and instance are used for matching. Text is expanded through
 * ReplaceTemplate2Value with a placeholder dictionary and joined with ApplyPragmaList and
 * ApplyContextSeparator, while ReplaceFilePath turns path placeholders into paths relative to the
 * output file.
 */
using System.Reflection;
using System.Threading;
using SourceGenerator.Domain.Constructs;
using SourceGenerator.Domain.IntegroXML;
using SourceGenerator.Domain.Utils;

namespace SourceGenerator.Domain.SourcesGen;

internal partial class SourcesGenInternal
{
    /// <summary>
    /// Returns the text for one template section. Missing pieces never throw; they come back as (*
    /// ... *) comments in the generated source, so the output shows what was not found. Linked
    /// branches use the separators stored on sectionInfoFoundAtSource. The unlinked branches use
    /// templatePrefixSeparator, templatePostfixSeparator, needFirstSeparator and needLastSeparator
    /// instead.
    /// </summary>
    internal string ApplyResultString(string? fromInstance, string foundInSourceSection, AllSectionInfo sectionInfoFoundAtSource, string templatePrefixSeparator, string templatePostfixSeparator, List<Dictionary<string, string>> CodeSections, VariableLinkInfo? variableLinkInfo = null, bool needFirstSeparator = false, bool needLastSeparator = false, CancellationToken token = default)
    {
        // Both arguments are required, while every lookup on CodeSections goes through ?. so a
        // null list counts as no sections.
        ArgumentNullException.ThrowIfNull(foundInSourceSection, nameof(foundInSourceSection));
        ArgumentNullException.ThrowIfNull(sectionInfoFoundAtSource, nameof(sectionInfoFoundAtSource));
        var result = "";
        // Placeholder values for linked sections that do not build the full attribute set. With
        // variableLinkInfo null both become "0". index falls back to the channel id when Index is
        // null, so Index null and channel Id 7 give index "7".
        Dictionary<string, string> predefVariables = new()
        {
            { "channel_id", $"{variableLinkInfo?.Channel_Data.Id ?? 0}"},
            { "index", $"{variableLinkInfo?.Index ?? variableLinkInfo?.Channel_Data.Id ?? 0}"},
        };
        //Case global instance
        Dictionary<string, string>? resFirstCodeSection = fromInstance switch
        {
            not null => CodeSections?.Where(x => x.TryGetValue("instance_name", out string? value) && (value ?? "::nonono") == (fromInstance ?? "::nonono")).FirstOrDefault(),
            _ => default
        };

        //Go Bye-type
        if (sectionInfoFoundAtSource.has_link)
        {
            // Child link: every code section that defines the requested section contributes, in
            // list order.
            if (sectionInfoFoundAtSource.link == CodeGenLinkType.Child)
            {
                IEnumerable<string>? sections = CodeSections?.Where(x => x.ContainsKey(foundInSourceSection)).Select(x => x[foundInSourceSection]);
                if (sections?.Any() == true)
                {
                    var currentResult = "";
                    var index = 0;
                    foreach (var section in sections ?? [])
                    {
                        // Separators go only between items unless the flags ask otherwise. The
                        // first item's prefix is dropped unless isNeedFirstPrefixSeparator is set,
                        // and the last item's postfix is dropped unless isNeedLastPostfixSeparator
                        // is set. With A, B, C and both flags false the result is A+post,
                        // pre+B+post, pre+C, all expanded with predefVariables.
                        currentResult += $"{(index == 0 && sectionInfoFoundAtSource.isNeedFirstPrefixSeparator == false ? "" : ReplaceTemplate2Value(sectionInfoFoundAtSource.PrefixSeparator, predefVariables.AsReadOnly(), token))}" +
                            $"{ReplaceTemplate2Value(section, predefVariables.AsReadOnly(), token)}" +
                            $"{(index == (sections?.Count() ?? -1) - 1 && sectionInfoFoundAtSource.isNeedLastPostfixSeparator == false ? "" : ReplaceTemplate2Value(sectionInfoFoundAtSource.PostfixSeparator, predefVariables.AsReadOnly(), token))}";
                        index++;
                    }
                    return currentResult;
                }
                else
                {
                    // No component defines the section, so a comment naming the section, variable
                    // and instance is returned, followed by the PostfixSeparator without
                    // placeholder expansion.
                    return $"(* undefined section:{foundInSourceSection}" +
                        $" Variable: {variableLinkInfo?.VarName ?? "?"}" +
                        $" Instance: {variableLinkInfo?.InstanceName ?? "no"} *)" +
                        sectionInfoFoundAtSource.PostfixSeparator;
                }
            }
            // Program link: every code section whose task_name equals atTask contributes. One
            // lacking the section still yields an empty item, so it still receives its separators.
            if (sectionInfoFoundAtSource.link == CodeGenLinkType.Programm)
            {
                IEnumerable<string>? sections = CodeSections?.
                    Where(x => x.TryGetValue("task_name", out string? value) && (value ?? "::nonono") == sectionInfoFoundAtSource.atTask).
                    Select(z =>
                    {
                        z.TryGetValue(foundInSourceSection, out string? val);
                        return val ?? "";
                    });
                // With no matching code section the result is only this comment, since the loop
                // below then has nothing to add.
                string currentResult = sections?.Any() == true ? "" : $"(* undefined section:{foundInSourceSection} for programm(s)*)";
                var index = 0;
                foreach (var section in sections ?? [])
                {
                    currentResult += $"{(index == 0 && sectionInfoFoundAtSource.isNeedFirstPrefixSeparator == false ? "" : ReplaceTemplate2Value(sectionInfoFoundAtSource.PrefixSeparator, predefVariables.AsReadOnly(), token))}" +
                                $"{ReplaceTemplate2Value(section, predefVariables.AsReadOnly(), token)}" +
                                $"{(index == (sections?.Count() ?? -1) - 1 && sectionInfoFoundAtSource.isNeedLastPostfixSeparator == false ? "" : ReplaceTemplate2Value(sectionInfoFoundAtSource.PostfixSeparator, predefVariables.AsReadOnly(), token))}";
                    index++;
                }
                return currentResult;
            }
            if (sectionInfoFoundAtSource.link == CodeGenLinkType.Task)
            {
                // Once per task: only the code section whose instance_name equals atTask is read.
                // If that section or its entry is missing, the output is just the expanded
                // postfix.
                if (sectionInfoFoundAtSource.is_once)
                {
                    var section = CodeSections?
                        .FirstOrDefault(x => x.TryGetValue("instance_name", out var value) && (value ?? "::nonono") == sectionInfoFoundAtSource.atTask);
                    var v = "";
                    section?.TryGetValue(foundInSourceSection, out v);
                    return $"{ReplaceTemplate2Value(v ?? "", predefVariables.AsReadOnly(), token)}" +
                    $"{ReplaceTemplate2Value(sectionInfoFoundAtSource.PostfixSeparator, predefVariables.AsReadOnly(), token)}";
                }
                else
                {
                    // Repeated task sections differ from the program link: empty or missing values
                    // are filtered out, and every item gets both separators, with no trimming at
                    // the ends.
                    IEnumerable<string>? sections = CodeSections?.
                        Where(x => x.TryGetValue("task_name", out var value) && (value ?? "::nonono") == sectionInfoFoundAtSource.atTask).
                        Select(z =>
                        {
                            z.TryGetValue(foundInSourceSection, out var val);
                            return val ?? "";
                        })?.Where(y => !string.IsNullOrEmpty(y));
                    if (sections?.Any() == true)
                    {
                        var currentResult = "";
                        foreach (var section in sections ?? [])
                        {
                            currentResult += ReplaceTemplate2Value(sectionInfoFoundAtSource.PrefixSeparator, predefVariables.AsReadOnly(), token) +
                                ReplaceTemplate2Value(section, predefVariables.AsReadOnly(), token) +
                                $"{ReplaceTemplate2Value(sectionInfoFoundAtSource.PostfixSeparator, predefVariables.AsReadOnly(), token)}";
                        }
                        return currentResult;
                    }
                    else
                    {
                        return $"(* undefined Task section:{foundInSourceSection} *)" +
                            sectionInfoFoundAtSource.PostfixSeparator;
                    }
                }
            }

            // The remaining linked case is a per-variable section, which cannot be built without
            // the variable's channel data.
            if (variableLinkInfo == null)
            {
                result = $"(* Unknown variable for {foundInSourceSection}*)";
                return result;
            }

            // Every public property of the channel data with a non-null value becomes a
            // placeholder under its property name, holding its ToString text. sections is skipped
            // because its entries are resolved one by one below.
            Dictionary<string, string> AttributesObject = variableLinkInfo.Channel_Data.GetType().GetProperties().
                    Where(x => x.GetValue(variableLinkInfo.Channel_Data) != null && x.Name != "sections").
                    ToDictionary(x => x.Name, x => x.GetValue(variableLinkInfo.Channel_Data)?.ToString() ?? "") ?? new Dictionary<string, string>();

            // parent comes from the matched instance's code section and overrides a channel
            // property of the same name.
            if (resFirstCodeSection?.TryGetValue("parent", out string? parenttag) == true)
                AttributesObject["parent"] = parenttag ?? "";


            // A non-null subindex property switches the section lookup below to per-subindex keys.
            AttributesObject.TryGetValue("subindex", out var subindex);

            // Each channel section name becomes a placeholder filled from the matched instance's
            // code section. With subindex 2 and a section named init the key looked up is
            // sub2.init; without subindex it is init. Names that cannot be resolved get an
            // unknown-section comment, so the gap stays visible in the output.
            foreach (var kvitem in variableLinkInfo.Channel_Data.sections ?? new Dictionary<string, string>().AsReadOnly())
            {
                //Если секция с индексом
                if (subindex != null)
                {
                    if (resFirstCodeSection != null && resFirstCodeSection.TryGetValue($"sub{subindex ?? "-1"}.{kvitem.Key}", out string? vale))
                        AttributesObject[kvitem.Key] = vale;
                    else
                        AttributesObject[kvitem.Key] = $"(* unknown section:{kvitem.Key}*)";
                }
                else if (resFirstCodeSection?.TryGetValue(kvitem.Key, out var val) == true)
                {
                    AttributesObject[kvitem.Key] = val;
                }
                else
                    AttributesObject[kvitem.Key] = $"(* unknown section:{kvitem.Key}*)";
            }

            // These fixed keys are written after the reflected properties and sections, so they
            // override any entry with the same name.
            AttributesObject["var_name"] = variableLinkInfo.VarName;
            AttributesObject["instance_name"] = variableLinkInfo?.InstanceName ?? "";
            AttributesObject["channel_id"] = $"{variableLinkInfo?.Channel_Data.Id ?? 0}";
            AttributesObject["index"] = $"{variableLinkInfo?.Index ?? variableLinkInfo?.Channel_Data.Id ?? 0}";
            AttributesObject["bitnumber"] = $"{variableLinkInfo?.Bitnumber ?? -1}";
            if (resFirstCodeSection?.TryGetValue("instance", out var inst) == true)
            {
                AttributesObject["instance"] = AttributesObject["I"] = inst ?? "-1";
            }
            else
            {
                inst = null;
                AttributesObject["instance"] = AttributesObject["I"] = "-1";
            }
            //Если отдельные секции свои для переменных
            if (sectionInfoFoundAtSource.has_split)
            {
                // Split: each listed section is looked up through the whole component hierarchy
                // and expanded with the attributes. An instance name reported by the lookup
                // replaces instance_name. Because AttributesObject is shared across iterations,
                // that name also stays in effect for the following keys.
                foreach (var item in sectionInfoFoundAtSource.sections2values.Keys)
                {
                    var section = TakeSectionThisLevelOrUpper(item, CodeSections, null, variableLinkInfo, out string? setInstance); //Ищем секции поэлной иерархии
                    if (setInstance != null)
                    {
                        AttributesObject["instance_name"] = setInstance ?? AttributesObject["instance_name"];
                    }
                    // A section the hierarchy lookup cannot find is emitted as an undefined
                    // comment instead of being skipped.
                    result += ReplaceTemplate2Value(section ?? $"(* undefined section {item} *)", AttributesObject.AsReadOnly(), token);
                }
                // The postfix is added once after all split pieces, not after each one.
                return result + ReplaceTemplate2Value(sectionInfoFoundAtSource.PostfixSeparator, AttributesObject.AsReadOnly(), token);
            }
            else
            {
                string? catatSepTag = null;
                string? setInstance = null;
                // Section text stored in the channel data itself wins over the hierarchy. Only
                // when the channel has none is the hierarchy searched, starting from the matched
                // instance's code section.
                var hasTag2 = variableLinkInfo?.Channel_Data.sections?.TryGetValue(foundInSourceSection, out catatSepTag);
                if (!(hasTag2 ?? false))
                {
                    catatSepTag = TakeSectionThisLevelOrUpper(foundInSourceSection, CodeSections, resFirstCodeSection?.AsReadOnly() ?? new Dictionary<string, string>().AsReadOnly(), variableLinkInfo, out setInstance); //Ищем секции поэлной иерархии
                    if (setInstance != null)
                    {
                        AttributesObject["instance_name"] = setInstance ?? AttributesObject["instance_name"];
                    }
                }
                // Found text is wrapped in both separators and expanded with the attributes.
                // Otherwise the undefined-section comment is followed by the postfix without
                // placeholder expansion.
                var prefres = catatSepTag != null ?
                    $"{ReplaceTemplate2Value(sectionInfoFoundAtSource.PrefixSeparator, AttributesObject.AsReadOnly(), token)}" +
                    $"{ReplaceTemplate2Value(catatSepTag ?? "", AttributesObject.AsReadOnly(), token)}" +
                    $"{ReplaceTemplate2Value(sectionInfoFoundAtSource.PostfixSeparator, AttributesObject.AsReadOnly(), token)}"
                    : $"(* undefined section:{foundInSourceSection} Variable: {variableLinkInfo?.VarName ?? "?"}  Instance: {variableLinkInfo?.InstanceName ?? "?"} *)" +
                        sectionInfoFoundAtSource.PostfixSeparator;
                return prefres;
            }
        }
        else
        {
            //Если unique секции - объединияем все секции без повторов - ТОЛЬКО тег DESCEND закрывает это ограничение
            if (sectionInfoFoundAtSource.is_unique)
            {
                //Split? - Обрабатываем отдельно нужные теги
                if (sectionInfoFoundAtSource.has_split)
                {
                    // Unique with split: the split sections are gathered first. If any code
                    // section also defines foundInSourceSection, the branch below assigns result
                    // again and replaces this value.
                    result = AskSplittedSection(CodeSections ?? Enumerable.Empty<Dictionary<string, string>>(), sectionInfoFoundAtSource.sections2values.Keys, templatePostfixSeparator, needLastSeparator, false, true, token);
                }

                //Берем теги с upper-level
                if (sectionInfoFoundAtSource.is_descent)
                {
                    // Downward unique: path placeholders are resolved against DestinationPath, and
                    // the list is reversed so the last code section comes first.
                    var fileSections = CodeSections?.
                        Where(x => x.ContainsKey(foundInSourceSection)).
                        Select(x => ReplaceFilePath(x[foundInSourceSection], sectionInfoFoundAtSource.DestinationPath, token))?.
                        Reverse();
                    if (fileSections?.Any() == true)
                    {
                        List<string>? ascendedSortedFilepath;
                        if (sectionInfoFoundAtSource.has_path)
                        {
                            // With has_path the texts go through AskComponentsSections with the
                            // descending dictionary; otherwise they are copied unchanged.
                            ascendedSortedFilepath = AskComponentsSections(fileSections, DescendedSortedSectionsDictionary);
                        }
                        else
                        {
                            ascendedSortedFilepath = [];
                            ascendedSortedFilepath.AddRange(fileSections);
                        }
                        var liner = new List<string>();
                        // Distinct keeps the first copy of each text and drops later duplicates,
                        // which is what makes the section unique. The count passed to
                        // ApplyContextSeparator is taken after duplicates are removed.
                        liner.AddRange(ascendedSortedFilepath.Distinct());
                        result = ApplyPragmaList(liner,
                                ApplyContextSeparator(templatePrefixSeparator, liner.Count, DescendedSortedSectionsDictionary, token),
                                ApplyContextSeparator(templatePostfixSeparator, liner.Count, DescendedSortedSectionsDictionary, token),
                                needFirstSeparator, needLastSeparator);
                    }
                }
                else
                {
                    // Upward unique: the same steps as above, but kept in code-section order and
                    // paired with the ascending dictionary.
                    var fileSections = CodeSections?.
                        Where(x => x.ContainsKey(foundInSourceSection)).
                        Select(x => ReplaceFilePath(x[foundInSourceSection], sectionInfoFoundAtSource.DestinationPath, token));
                    if (fileSections?.Any() == true)
                    {
                        List<string>? ascendedSortedFilepath;
                        if (sectionInfoFoundAtSource.has_path)
                        {
                            ascendedSortedFilepath = AskComponentsSections(fileSections, AscendedSortedSectionsDictionary);
                        }
                        else
                        {
                            ascendedSortedFilepath = [];
                            ascendedSortedFilepath.AddRange(fileSections);
                        }
                        var liner = new List<string>();
                        liner.AddRange(ascendedSortedFilepath.Distinct());
                        result = ApplyPragmaList(liner,
                            ApplyContextSeparator(templatePrefixSeparator, liner.Count, AscendedSortedSectionsDictionary, token),
                            ApplyContextSeparator(templatePostfixSeparator, liner.Count, AscendedSortedSectionsDictionary, token),
                            needFirstSeparator, needLastSeparator);
                    }
                }
            }
            //Если секции инстанса - только секцию из инстанса
            else if (sectionInfoFoundAtSource.is_once)
            {
                //Split? - Обрабатываем отдельно нужные теги
                if (sectionInfoFoundAtSource.has_split)
                {
                    // Once with split still builds from all code sections through
                    // AskSplittedSection and returns at the end of the method.
                    result = AskSplittedSection(CodeSections ?? Enumerable.Empty<Dictionary<string, string>>(), sectionInfoFoundAtSource.sections2values.Keys, templatePostfixSeparator, needLastSeparator, false, true, token);
                }
                else
                {
                    // The matched instance's own section is tried first, then the first code
                    // section that defines it, then an undefined comment.
                    if (resFirstCodeSection?.TryGetValue(foundInSourceSection, out result) == true)
                        return result;
                    else if (CodeSections?.Where(x => x.ContainsKey(foundInSourceSection)).FirstOrDefault()?.TryGetValue(foundInSourceSection, out result) ?? false)
                        return result;
                    else
                        return $"(* undefined section {foundInSourceSection} *)";
                }
            }
            //Если берем секции с upper уровня - хранимого в верхней части - путь в файле от более подробного уровня до менее подробного
            else if (sectionInfoFoundAtSource.is_descent)
            {
                //Split? - Обрабатываем отдельно нужные теги
                if (sectionInfoFoundAtSource.has_split)
                {
                    // Descent with split passes the flag pair true, false to AskSplittedSection,
                    // where the unique case passes false, true.
                    result = AskSplittedSection(CodeSections ?? Enumerable.Empty<Dictionary<string, string>>(), sectionInfoFoundAtSource.sections2values.Keys, templatePostfixSeparator, needLastSeparator, true, false, token);
                }

                else
                {
                    // Plain descent applies no path replacement and no duplicate removal. The
                    // reversal puts the last code section first.
                    var fileSections = CodeSections?.Where(x => x.ContainsKey(foundInSourceSection)).Select(x => x[foundInSourceSection]).Reverse();
                    if (fileSections?.Any() == true)
                    {
                        List<string>? sectionsTakenOut;
                        if (sectionInfoFoundAtSource.has_path)
                        {
                            sectionsTakenOut = AskComponentsSections([.. fileSections], DescendedSortedSectionsDictionary);
                        }
                        else
                        {
                            sectionsTakenOut = [.. fileSections];
                        }
                        var harvest = sectionsTakenOut;

                        // Separators come from ApplyContextSeparator with the descending
                        // dictionary and the final item count.
                        result = ApplyPragmaList(harvest,
                        ApplyContextSeparator(templatePrefixSeparator, harvest.Count, DescendedSortedSectionsDictionary, token),
                        ApplyContextSeparator(templatePostfixSeparator, harvest.Count, DescendedSortedSectionsDictionary, token),
                        needFirstSeparator, needLastSeparator);
                    }
                }

            }
            //Берем последний тег - файл первый уровень - вложенность от менее подробного уровня до более подробного
            else
            {
                //Split? - Обрабатываем отдельно нужные теги
                if (sectionInfoFoundAtSource.has_split)
                {
                    // Default case with split passes false, false for both flags.
                    result = AskSplittedSection(CodeSections ?? Enumerable.Empty<Dictionary<string, string>>(), sectionInfoFoundAtSource.sections2values.Keys, templatePostfixSeparator, needLastSeparator, false, false, token);
                }
                else
                {
                    // Default case: sections stay in code-section order, with no path replacement
                    // and no duplicate removal, and are joined with the ascending dictionary's
                    // context separators.
                    var fileSections = CodeSections?.Where(x => x.ContainsKey(foundInSourceSection)).Select(x => x[foundInSourceSection]);
                    if (fileSections?.Any() == true)
                    {
                        List<string>? AscendedSortedGenderFilepath;
                        if (sectionInfoFoundAtSource.has_path)
                        {
                            AscendedSortedGenderFilepath = AskComponentsSections(fileSections, AscendedSortedSectionsDictionary);
                        }
                        else
                        {
                            AscendedSortedGenderFilepath = [];
                            AscendedSortedGenderFilepath.AddRange(fileSections);
                        }
                        var Gender = AscendedSortedGenderFilepath;
                        result = ApplyPragmaList(Gender,
                                                ApplyContextSeparator(templatePrefixSeparator, Gender.Count, AscendedSortedSectionsDictionary, token),
                                                ApplyContextSeparator(templatePostfixSeparator, Gender.Count, AscendedSortedSectionsDictionary, token), needFirstSeparator, needLastSeparator);
                    }

                }
            }
            // Unlinked branches that found nothing return the empty string set at the start of the
            // method.
            return result;
        }
    }

    /// <exception cref="OperationCanceledException"></exception>
    internal static string ReplaceFilePath(string sourceTag, string TargetFilePath, CancellationToken cancellation)
    {
        // Bracketed placeholders hold a path, and each is replaced by that path relative to
        // TargetFilePath, using / as the separator. 14 is the length of %path_to_file[, so the
        // path starts right after it.
        int fr = sourceTag.IndexOf("%path_to_file[");
        if (fr != -1)
        {
            do
            {
                // Cancellation is checked once per placeholder and throws
                // OperationCanceledException.
                cancellation.ThrowIfCancellationRequested();
                // The closing ]% is searched from the placeholder start. Without it the text is
                // returned, keeping any earlier replacements.
                var fr_end = sourceTag.IndexOf("]%", fr);
                if (fr_end == -1) return sourceTag;
                var origffile = sourceTag[(fr + 14)..(fr_end)];
                // With TargetFilePath out/gen and placeholder %path_to_file[out/lib/a.st]%,
                // GetRelativePath treats out/gen as a directory and gives ../lib/a.st.
                var repl = Path.GetRelativePath(TargetFilePath, origffile).Replace(Path.DirectorySeparatorChar, '/');
                // The removed length, fr_end + 2 - fr, covers the whole placeholder including the
                // closing ]%.
                sourceTag = sourceTag.Remove(fr, (fr_end + 2) - fr);
                sourceTag = sourceTag.Insert(fr, repl);
                // The search restarts from the beginning because the inserted path shifts all
                // later positions.
                fr = sourceTag.IndexOf("%path_to_file[");
            }
            while (fr != -1);
            // Once any bracketed placeholder was found, the plain form below is not processed.
            return sourceTag;
        }
        // A plain %path_to_file% is replaced by TargetFilePath as given, not made relative.
        fr = sourceTag.IndexOf("%path_to_file%");//Если просто тег
        if(fr == -1) return sourceTag;
        return sourceTag.Replace("%path_to_file%", TargetFilePath);
    }
}
