/*
 * Expands the section markers in one piece of generated source text for a task or component
 * instance, and returns the new text. ReplaceCodeSection first picks which section maps in
 * InSourcesCodeSections the instance may see. It then resolves markers through ApplyResultString,
 * repeating until a pass changes nothing. For component sources it then applies conditionals, stop
 * or warning markers, file paths and template values, and finally the N and NN tags.
 * TakeSectionThisLevelOrUpper resolves one section name: it tries bit- and channel-specific keys
 * before plain ones, then climbs the parent chain. When the entry already holds the input
 * section's key, the result is written back into InSourcesCodeSections.
 */
#pragma warning disable IDE0130

#nullable enable
namespace SourceGenerator.Domain.SourcesGen
{
    internal partial class SourcesGenInternal
    {
        /// <summary>
        /// InSourcesCodeSections holds one dictionary per component instance, keyed by fields such
        /// as instance_name, name and parent plus section names. It is read throughout, and its
        /// entry at numberAtInSources may get a section value overwritten at the end.
        /// current_instance may be null, meaning the text is expanded against the single map at
        /// numberAtInSources.
        /// </summary>
        internal string ReplaceCodeSection(
        string current_task,
        string?current_instance,
        int numberAtInSources,
        string InputSectionName,
        bool isTask,
        string theSourceFileName,
        string sourceText,
        ref List<Dictionary<string, string>> InSourcesCodeSections,
        IReadOnlyDictionary<string, string> enviroment,
        Domain.Logger.ISourceGenLogger? logger = null,
        CancellationToken token = default
    )
    {
        // A null or empty text is returned unchanged, and nothing is written back into
        // InSourcesCodeSections.
        if (string.IsNullOrEmpty(sourceText))
        { return sourceText; }
        
        // An index below zero or past the end falls back to EmptyStringDictionry. This map is only
        // used below when current_instance is null.
        Dictionary<string, string> generalSectionsMap =
            (numberAtInSources >= 0 && numberAtInSources < InSourcesCodeSections.Count) ?
                    InSourcesCodeSections[numberAtInSources]
                    : EmptyStringDictionry;

        
        #region first stage for not-ednableAll significant section
        var stopwatch2 =
            new System.Diagnostics.Stopwatch();
        stopwatch2.Start();

        // Picks the candidate maps. With no instance, only the map at numberAtInSources is used. A
        // task sees every map. A component instance sees what
        // GetAllExceptBrothersAndTheirsChildren returns for it.
        var listOfCodeSections1 =
            ((current_instance is not null) ?
                (isTask ?
                    InSourcesCodeSections.AsReadOnly() :
                    GetAllExceptBrothersAndTheirsChildren(
                        current_instance,
                        InSourcesCodeSections,
                        token
                        )
                )
                :
                new List<Dictionary<string, string>>
                {
                    generalSectionsMap
                }.AsReadOnly()
            );
        
        List<Dictionary<string, string>>? llistOfCodeSections = null;
        
        // Takes the parent of the first entry whose instance_name equals current_instance. The
        // result is "??" when no entry matches or the entry has no parent key, and that value then
        // flows into TakeAllForThisParent.
        var MyParent = InSourcesCodeSections?.FirstOrDefault(
                        s => s?.TryGetValue("instance_name", out var instance_name) == true &&
                        (instance_name ?? "??") == current_instance
                    )?.TryGetValue("parent", out var parent) == true ? parent ?? "??" : "??";

        // The name of the same entry. It is "" when the stored value is null and "??" when no
        // entry matches or it has no name key. It is later handed to both ReplaceNTag calls.
        string MyName = InSourcesCodeSections?.FirstOrDefault(
                            s => s?.TryGetValue("instance_name", out var instance_name) == true &&
                            (instance_name ?? "??") == current_instance
                        )?.TryGetValue("name", out var name) == true ? name ?? "" : "??";


        // Names of the instances that TakeAllForThisParent returns for MyParent. They are matched
        // by instance_name both when narrowing the candidate list and when building brothers.
        var BrothersInstances = TakeAllForThisParent(
                                    MyParent,
                                    (InSourcesCodeSections ?? new List<Dictionary<string, string>>()).AsReadOnly()
                                );
        

        // The maps of those instances. The query is deferred, so it is only evaluated when the N
        // tag replacement enumerates it.
        IEnumerable<Dictionary<string, string>> brothers =
            InSourcesCodeSections?
                .Where(
                    s => s?.TryGetValue("instance_name", out var instance_name) == true &&
                    BrothersInstances.Contains(instance_name ?? "??")
                )
            ?? Array.Empty<Dictionary<string, string>>();

        // Narrowing only happens for a named, non-task instance. Tasks and instanceless calls use
        // the whole candidate list.
        if (!string.IsNullOrEmpty(current_instance) && !isTask)
        {
            // SingleOrDefault throws InvalidOperationException if more than one candidate
            // satisfies IsEQNameOrParent for this instance. When none matches, the candidate list
            // is used as is.
            Dictionary<string, string>? st =
                listOfCodeSections1?
                .SingleOrDefault(y => IsEQNameOrParent(y ?? new Dictionary<string, string>(), current_instance, false));
            if (st is not null)
            {
                // Keeps the candidates that belong to sibling instances or whose parent is this
                // instance, so direct children stay visible. When there are no siblings, the whole
                // candidate list is kept.
                llistOfCodeSections =
                    (BrothersInstances.Any() ?
                    listOfCodeSections1?
                        .Where(
                            x =>
                                (x.TryGetValue("instance_name", out var instance_name) &&
                                    BrothersInstances.Contains(instance_name ?? ""))
                                ||
                                (x.TryGetValue("parent", out var parent) && parent == current_instance)
                        )
                        .ToList() :
                    listOfCodeSections1?.ToList()
                    );

                bool needAdd = true;
                // The matched map must have a name. The duplicate check below compares by that
                // name, not by reference.
                if (!st.TryGetValue("name", out var rzs))
                {
                    throw new PublicComponents.Exceptions.SourceGeneratorException(Properties.Strings.UnknownSectionName);
                }
                
                // Every entry in the narrowed list must have a "name" key, or the indexer throws
                // KeyNotFoundException. Finding the same name once is enough to skip appending.
                foreach (var llt in llistOfCodeSections ?? Enumerable.Empty<Dictionary<string, string>>())
                {
                    token.ThrowIfCancellationRequested();
                    var hh = llt["name"];
                    if (llt["name"] == rzs)
                    {
                        needAdd = false; break;
                    }
                }

                // Builds a new list one longer than the narrowed one and puts the instance's own
                // map in the last slot. For example, with 3 narrowed maps, count is 4: slots 0 to
                // 2 are copied over and st goes into slot 3.
                if (needAdd)
                { 
                    var mys = st ?? new Dictionary<string, string>(); 
                    var mys2 = llistOfCodeSections ?? new List<Dictionary<string, string>>();
                    
                    int count = 1 + mys2.Count;
                    List<Dictionary<string, string>> lst = new List<Dictionary<string, string>>(count);

                    // SetCount makes the four slots addressable, so the span below can be written
                    // without Add calls. Every slot is then filled by the copy and the final
                    // assignment.
                    System.Runtime.InteropServices.CollectionsMarshal.SetCount(lst, count);
                    Span<Dictionary<string, string>> destination =
                        System.Runtime.InteropServices.CollectionsMarshal.AsSpan(lst);

                    int offset = 0;
                    Span<Dictionary<string, string>> span2 = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(mys2);
                    span2.CopyTo(destination.Slice(offset, span2.Length));
                    offset += span2.Length;

                    destination[offset] = mys;
                    offset++;

                    llistOfCodeSections = lst;
                
                }
            }
            else
            {
                llistOfCodeSections =
                    listOfCodeSections1?.ToList();
            }
        }
        else
        {
            llistOfCodeSections =
                listOfCodeSections1?.ToList();
        }
        #endregion

        #region first stage found allSection
       
        // For each section match that does not contain "@L", both maps are keyed by the text
        // between index 2 and the first anyOfArray character found from index 2 on. map3 gets an
        // empty value. map4 gets the text after that character, minus the match's last three
        // characters, or a single space when fewer than three characters follow it. For example, a
        // 20-character match with the character at index 8 gives a key of characters 2 to 7, and
        // map4 gets the 8 characters 9 to 16.
        var map3 = new Dictionary<string, string>();
        var map4 = new Dictionary<string, string>();
        // The current culture's decimal separator, passed to the conditional evaluation in the
        // second stage.
        var decimalSeparator =
                System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        foreach (var s in SectionRegexp().Matches(sourceText))
        {
            token.ThrowIfCancellationRequested();

            var rr =
                    s?.ToString() ??
                        throw new PublicComponents.Exceptions.SourceGeneratorException(Properties.Strings.NoMatchDeclaredSections);
            var allindex = rr.IndexOfAny(anyOfArray, 2);
            var startContainsIndex = allindex + 1;
            
            if (!rr.Contains("@L", StringComparison.CurrentCulture))
            {
                map3[rr.Substring(2, allindex - 2)] = "";
                if (startContainsIndex + 2 >= rr.Length)
                {
                    map4[rr.Substring(2, allindex - 2)] = " ";
                }
                else
                {
                    map4[rr.Substring(2, allindex - 2)] = rr.Substring(startContainsIndex,
                        rr.Length - 3 - startContainsIndex);
                }
            }
        }
        #endregion

        Dictionary<string, List<AllSectionInfo>>? allsections = default;
        #region alogorithm
        // ReplaceNumOf and ReplaceSumOf run once, before section expansion, against the same
        // narrowed list that the markers resolve against.
        sourceText = ReplaceNumOf(sourceText, (llistOfCodeSections ?? new List<Dictionary<string, string>>()).AsReadOnly(), token);
        sourceText = ReplaceSumOf(sourceText, (llistOfCodeSections ?? new List<Dictionary<string, string>>()).AsReadOnly(), token);
        string newSourceText;
        // Each pass may insert section content that itself holds markers. The loop stops only when
        // a whole pass leaves the text unchanged.
        do
        {
            newSourceText = sourceText;
            token.ThrowIfCancellationRequested();
            // Re-extracts the markers from the current text on every pass. The target directory is
            // TheDestPath joined with the source file's directory. A null result means nothing is
            // replaced on this pass, which ends the loop.
            allsections = CheckExtractSectionFromString(
                sourceText,
                current_task,
                TheDestPath + "/" + Path.GetDirectoryName(theSourceFileName)
            );
            
            if (allsections is not null)
            {
                foreach (var ass in allsections.Keys)
                {
                    token.ThrowIfCancellationRequested();
                    foreach (var y in allsections[ass])
                    {
                        token.ThrowIfCancellationRequested();
                        var newval = "";
                        // Linked markers choose where content comes from through y.link. Each link
                        // type below is a separate check, but each marker has only one link value.
                        if (y.has_link)
                        {
                            // Input and output links expand once per variable link recorded for
                            // current_task. Only links whose FromTaskName is this task contribute,
                            // and each one contributes the content for the link's own instance,
                            // resolved with that link's bit and channel data.
                            if ((y.link == CodeGenLinkType.InputVariable) ||
                                (y.link == CodeGenLinkType.OutputVarible))
                            {
                                List<VariableLinkInfo>? listOfLinks = null;
                                if (y.link == CodeGenLinkType.InputVariable)
                                {
                                    Task2listOfInputVariablesAtAll?.
                                        TryGetValue(current_task,
                                        out listOfLinks);
                                }
                                else
                                {
                                    Task2listOfOutputVariablesAtAll?.
                                        TryGetValue(current_task,
                                        out listOfLinks);
                                }

                                foreach (var onevar in listOfLinks ?? new List<VariableLinkInfo>())
                                {
                                    token.ThrowIfCancellationRequested();
                                    if (current_task == onevar.FromTaskName)
                                    {
                                        newval += ApplyResultString(
                                                    onevar.InstanceName,
                                                    ass,
                                                    y,
                                                    y.PrefixSeparator,
                                                    y.PostfixSeparator,
                                                    llistOfCodeSections,
                                                    onevar,
                                                    y.isNeedFirstPrefixSeparator,
                                                    y.isNeedLastPostfixSeparator,
                                                    token);
                                        // With is_once set, only the first matching link
                                        // contributes.
                                        if (y.is_once)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // When no link produced text, a visible placeholder that names the
                                // section is inserted instead of leaving the marker in place.
                                if (newval == "")
                                {
                                    newval =
                                        string.Format("(*not found section {0} Link Variable *)", ass);
                                }
                            }
                            // Program, child and task links all resolve against the current
                            // instance with no variable link. They differ only in the placeholder
                            // inserted when the result is empty.
                            if (y.link == CodeGenLinkType.Programm)
                            {
                                newval = ApplyResultString(
                                                current_instance,
                                                ass,
                                                y,
                                                y.PrefixSeparator,
                                                y.PostfixSeparator,
                                                llistOfCodeSections,
                                                null,
                                                y.isNeedFirstPrefixSeparator,
                                                y.isNeedLastPostfixSeparator,
                                                token
                                            );
                                if (newval == "")
                                {
                                    newval =
                                        string.Format("(*not found section {0} Link Program* *)", ass);
                                }
                            }

                            if (y.link == CodeGenLinkType.Child)
                            {
                                newval = ApplyResultString(
                                                current_instance,
                                                ass,
                                                y,
                                                y.PrefixSeparator,
                                                y.PostfixSeparator,
                                                llistOfCodeSections,
                                                null,
                                                y.isNeedFirstPrefixSeparator,
                                                y.isNeedLastPostfixSeparator,
                                                token
                                            );

                                if (newval == "")
                                {
                                    newval = "(*not found section content Link Child*)";
                                }
                            }
                            if (y.link == CodeGenLinkType.Task)
                            { 
                                newval = ApplyResultString(
                                                current_instance,
                                                ass,
                                                y,
                                                y.PrefixSeparator,
                                                y.PostfixSeparator,
                                                llistOfCodeSections,
                                                null,
                                                y.isNeedFirstPrefixSeparator,
                                                y.isNeedLastPostfixSeparator,
                                                token
                                            );

                                if (newval == "")
                                {
                                    newval = "(*not found section content Task Child*)";
                                }
                            }
                        }
                        else
                        {
                            // Unlinked markers get no placeholder, so an empty result simply
                            // removes the marker.
                            newval = ApplyResultString(
                                            current_instance,
                                            ass,
                                            y,
                                            y.PrefixSeparator,
                                            y.PostfixSeparator,
                                            llistOfCodeSections,
                                            null,
                                            y.isNeedFirstPrefixSeparator,
                                            y.isNeedLastPostfixSeparator,
                                            token
                                        );
                        }
                        // string.Replace swaps every occurrence of the marker text. Repeated
                        // identical markers therefore all get the value computed for the first
                        // one.
                        sourceText = sourceText.Replace(y.name, newval);
                    }
                }
            }
        } while (newSourceText != sourceText);

        
        // The second stage runs only for instanceless or out-of-range calls marked by -1, or when
        // the section name or source file path starts with code/components, using the platform's
        // directory separator.
        if ((numberAtInSources == -1) || (
            InputSectionName.StartsWith("code" + Path.DirectorySeparatorChar + "components") ||
            theSourceFileName.StartsWith("code" + Path.DirectorySeparatorChar + "components")
        ))
        {
            // The environment is copied into a mutable map because ApplyIfANYThisLevel takes it by
            // ref. The resulting map is the one that ReplaceTemplate2Value later substitutes from.
            var MyAllMap2 = new Dictionary<string, string>();
            foreach (var y in enviroment ?? new Dictionary<string, string>().AsReadOnly())
            {
                MyAllMap2.Add(y.Key, y.Value);
            }
            // Conditionals are applied first, so the stop, warning, path and template steps only
            // see the branches that remain.
            sourceText = IfDefEqEtc.ApplyIfANYThisLevel(sourceText, ref MyAllMap2, decimalSeparator, logger, token);
            sourceText = StopOrErrorOrWarningParser.ApplyStopOrErrorOrWarning(
                    theSourceFileName, sourceText, current_instance ?? "instanceless", logger, token
            );

            // Unlike the directory passed during marker extraction, this one has its backslashes
            // turned into forward slashes.
            sourceText = ReplaceFilePath(sourceText, TheDestPath + "/" +  Path.GetDirectoryName(theSourceFileName)?.Replace("\\","/"), token);

            sourceText = ReplaceTemplate2Value(sourceText, MyAllMap2.AsReadOnly(), token);
        }

        // N tags are filled from the sibling maps and NN tags from every map. Both fall back to
        // "instanceless" when there is no instance.
        sourceText = ReplaceNTag(
                                "N",
                                sourceText,
                                MyName,
                                current_instance ?? "instanceless",
                                brothers
                                );
        sourceText = ReplaceNTag(
                                "NN",
                                sourceText,
                                MyName,
                                current_instance ?? "instanceless",
                                (InSourcesCodeSections ?? new List<Dictionary<string, string>>()).AsReadOnly()
                                );
        // The expanded text replaces the stored section only when the entry already has the key
        // InputSectionName. ElementAt throws ArgumentOutOfRangeException for an index past the
        // end.
        if ((numberAtInSources >= 0) && (!string.IsNullOrEmpty(InputSectionName)))
        {
            if (InSourcesCodeSections?.ElementAt(numberAtInSources)?.ContainsKey(InputSectionName) == true)
            {
                InSourcesCodeSections[numberAtInSources][InputSectionName] = sourceText;
            }
        }
        #endregion
        return sourceText;
    }

    /// <summary>
    /// Resolves a section's text for one instance map and returns null when nothing is found.
    /// from_instance receives the instance_name of the map that supplied the text. For example,
    /// with "init", bit 3, cio 2 and channel 5, the keys are tried in this order: "init.bit",
    /// "init.bit.3", "cio(2).ch(5).init.bit.3", "cio(2).ch(5).init.bit", a "cio(2).ch(5).sub..."
    /// key ending in "init", "cio(2).ch(5).init", "cio(2).init", "origin.init", and then "init".
    /// </summary>
    internal static string TakeSectionThisLevelOrUpper(
            string sectionName,
            List<Dictionary<string, string>> CodeSections,
            IReadOnlyDictionary<string, string>? currentComponent,
            VariableLinkInfo? currentLink,
            out string? from_instance
        )
    {
        ArgumentException.ThrowIfNullOrEmpty(nameof(sectionName));
        ArgumentException.ThrowIfNullOrEmpty(nameof(CodeSections));

        from_instance = null;
        // An explicit component wins. Otherwise the first map whose instance_name equals the
        // link's InstanceName is used, and after that a map whose Id and instance fields match the
        // link's component and instance ids. Without a link these compare against "" and "-1".
        IReadOnlyDictionary<string, string>? onecodeSections =
                (
                    currentComponent ??
                    (
                        CodeSections?.FirstOrDefault(x => (x.TryGetValue("instance_name", out var instance_name)
                                                            &&
                                                            instance_name
                                                            ==
                                                            (currentLink?.InstanceName ?? "")
                                                            )
                                                        )
                        ??
                        CodeSections?.FirstOrDefault(x =>
                            x.TryGetValue("Id", out var Id) &&
                            Id == currentLink?.IdOfComponent.ToString() &&
                            x.TryGetValue("instance", out var instance) &&
                            instance == (currentLink?.InstanceId ?? -1).ToString()
                        )
                    )
                )
                ;

        string? resultSectionContent = null;
        // Bit-specific keys are only tried when the link carries a bit number. The generic ".bit"
        // key is preferred over the numbered one.
        if ((currentLink?.Bitnumber ?? -1) != -1)
        {
            if (onecodeSections?.TryGetValue(sectionName + ".bit", out resultSectionContent) == true)
            {
                onecodeSections?.TryGetValue("instance_name", out from_instance);
                return resultSectionContent;
            }
            if (onecodeSections?.TryGetValue($"{sectionName}.bit.{currentLink?.Bitnumber}", out resultSectionContent) ==
                true)
            {
                onecodeSections?.TryGetValue("instance_name", out from_instance);
                return resultSectionContent;
            }
        }

        if ((currentLink?.Bitnumber ?? -1) != -1)
        {
            // ЩЦ
            if ((currentLink?.CioId ?? -1) != -1)
            {
                if ((currentLink?.CioId ?? -1) != -1)
                {
                    // A missing channel is written as ch(-1) in these keys, so they can still
                    // match maps that use that form.
                    if (onecodeSections?.TryGetValue(
                            $"cio({currentLink?.CioId}).ch({currentLink?.Channel_Data?.Id ?? -1}).{sectionName}.bit.{currentLink?.Bitnumber ?? -1}",
                            out resultSectionContent) == true)
                    {
                        onecodeSections?.TryGetValue("instance_name", out from_instance);
                        return resultSectionContent;
                    }

                    if (onecodeSections?.TryGetValue(
                            $"cio({currentLink?.CioId}).ch({currentLink?.Channel_Data?.Id ?? -1}).{sectionName}.bit",
                            out resultSectionContent) == true)
                    {
                        onecodeSections?.TryGetValue("instance_name", out from_instance);
                        return resultSectionContent;
                    }
                }
            }
        }

        // Channel keys need both a cio id and a channel id.
        if ((currentLink?.CioId ?? -1) != -1)
        {
            if ((currentLink?.Channel_Data?.Id ?? -1) != -1)
            {
                // Any key with the channel's "sub" prefix that ends with the section name matches,
                // including longer names with that ending. The first one in the dictionary's
                // enumeration order is used.
                var querry =
                    onecodeSections
                    ?.Keys.Where(x => x.StartsWith("cio(" + (currentLink?.CioId ?? -1) + ").ch(" +
                                                   (currentLink?.Channel_Data?.Id ?? -1) + ").sub") &&
                                  x.EndsWith(sectionName));
                if ((querry is not null) && (querry.Count() >= 1))
                {
                    onecodeSections?.TryGetValue(querry.First(), out resultSectionContent);
                    onecodeSections?.TryGetValue("instance_name", out from_instance);
                    return resultSectionContent;
                }
                if (onecodeSections?.TryGetValue(
                        "cio(" + currentLink?.CioId + ").ch(" + currentLink?.Channel_Data?.Id + ")." + sectionName,
                        out resultSectionContent) == true)
                {
                    onecodeSections?.TryGetValue("instance_name", out from_instance);
                    return resultSectionContent;
                }

                if (onecodeSections?.TryGetValue("cio(" + currentLink?.CioId + ")." + sectionName,
                        out resultSectionContent) == true)
                {
                    onecodeSections?.TryGetValue("instance_name", out from_instance);
                    return resultSectionContent;
                }
            }
        }
        // An "origin."-prefixed entry takes precedence over the plain section name.
        if (onecodeSections?.TryGetValue("origin." + sectionName, out resultSectionContent) == true)
        {
            onecodeSections?.TryGetValue("instance_name", out from_instance);
            return resultSectionContent;
        }
        if (onecodeSections?.TryGetValue(sectionName, out resultSectionContent) == true)
        {
            onecodeSections?.TryGetValue("instance_name", out from_instance);
            return resultSectionContent;
        }

        // If nothing matched, the search climbs to the parent instance. The link is passed as
        // null, so only the origin and plain keys are tried on upper levels, and from_instance
        // then names the ancestor that supplied the text.
        if (onecodeSections?.TryGetValue("parent", out string? MyParent) == true)
        {
            var nextSections = CodeSections?.FirstOrDefault(x =>
                x.TryGetValue("instance_name", out var instance_name) && (instance_name ?? "") == MyParent);

            if (nextSections is not null)
            {
                return TakeSectionThisLevelOrUpper(sectionName, CodeSections, nextSections?.AsReadOnly(), null, out from_instance);
            }
        }

        return null;
    }

    /// <summary>
    /// Returns, in source order, the names for which exactly one key of allSection starts with a
    /// double quote followed by code/components and ends with that name. SingleOrDefault throws
    /// InvalidOperationException when more than one key matches.
    /// </summary>
    private static List<string> AskComponentsSections(
                                IEnumerable<string> source,
                                IReadOnlyDictionary<string, IEnumerable<string>> allSection)
            {
                List<string> retSectionName = new();
                retSectionName.AddRange(from OneSectionName
                        in source
                    where allSection.Keys
                        .SingleOrDefault(
                            x => x.StartsWith("\"code" + Path.DirectorySeparatorChar + "components") && x.EndsWith(OneSectionName)) != null
                    select OneSectionName);
                return retSectionName;
            }

    /// <summary>
    /// Applies the same filter as AskComponentsSections: one matching quoted code/components key
    /// per kept name, with more than one match throwing.
    /// </summary>
    private static List<string> AskComponentsSectionsNew(
                                    IEnumerable<string> source,
                                    IReadOnlyDictionary<string, IEnumerable<string>> allSection)
                {
                    List<string> retSectionName = new();
                    retSectionName.AddRange(from OneSectionName
                            in source
                        where allSection.Keys
                            .SingleOrDefault(
                                x => x.StartsWith("\"code" + Path.DirectorySeparatorChar + "components") && x.EndsWith(OneSectionName)) != null
                        select OneSectionName);
                    return retSectionName;
                }
    }
}
#nullable restore
#pragma warning restore IDE0130
