/*
 * Parses tagged sections out of template text and expands them using lists of already processed
 * sections. CheckExtractSectionFromString turns each section match into an AllSectionInfo that
 * carries its separators, flags and link type, and groups those records by section name.
 * ApplyContextSeparator and ApplyPragmaList then build one separator per generated item and wrap
 * the items with them. ReplaceTemplate2Value, ReplaceNTag, ReplaceNumOf, ReplaceSumOf and
 * ExtractDefines rewrite %tag% text, working from dictionaries of processed sections keyed by
 * "name", "instance_name" and "parent". GetAllExceptBrothersAndTheirsChildren and
 * TakeAllForThisParent follow those parent links; every helper is static and shares no state.
 */
#pragma warning disable IDE0130

using SourceGenerator.Domain.Entities;
using SourceGenerator.Domain.FileSystem;
using SourceGenerator.Domain.Logger;
using SourceGenerator.Domain.Target;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using SourceGenerator.Infrastructure;
using SourceGenerator.Infrastructure.Target;
using SourceGenerator.Infrastructure.ElementsParser;

using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Properties;
using static SourceGenerator.Infrastructure.Target.ConstValuesHelpers;
using SourceGenerator.Infrastructure.FileSystem;

namespace SourceGenerator.Domain.SourcesGen;

internal partial class SourcesGenInternal
{

    private string TheDestPath = "";
    internal IReadOnlyDictionary<string, List<VariableLinkInfo>>? Task2listOfInputVariablesAtAll;
    internal IReadOnlyDictionary<string, List<VariableLinkInfo>>? Task2listOfOutputVariablesAtAll;

    public ISourceGenLogger? Logger { get; set; }
    public TargetTemplate? Target { get; set; }

    /// <summary>
    /// Ищет в <em>StrSource</em> вхождения каждого ключа из <paramref name="replace_dict"/> и заменяет на соответствующие значения.
    /// </summary>
    /// <remarks>Если в процессе подстановки не осталось ни одного знака <c>%</c> дальнейшие поиски прекращаются.</remarks>
    /// <param name="src">Текст, в котором происходит подстановка.</param>
    /// <param name="replace_dict"></param>
    /// <param name="token"></param>
    /// <returns>Результат подстановки.</returns>
    internal static string ReplaceTemplate2Value(string src, IReadOnlyDictionary<string, string> replace_dict, CancellationToken token)
    {
        // Null or empty text is returned unchanged, so callers get back exactly what they passed
        // in.
        if (string.IsNullOrEmpty(src))
        {
            return src;
        }

        foreach (KeyValuePair<string, string> k in replace_dict)
        {
            token.ThrowIfCancellationRequested();
            // The check runs before each key, so once no '%' is left the remaining keys are
            // skipped; a text without any '%' costs no Replace call at all.
            if (!src.Contains('%'))
            {
                break;
            }

            // Keys are applied in dictionary order, so a value that itself contains %other% is
            // expanded only if "other" comes later in the enumeration.
            src = src.Replace('%' + k.Key + '%', k.Value);
        }

        return src;
    }

    /// <summary>
    /// Выделяет из всего текста только "%tag%".
    /// <para>"Сложение" со знаком % отменено..</para>
    /// </summary>
    /// <param name="delimeter"></param>
    /// <returns></returns>
    internal static List<string> TakeTheDefines(string delimeter) => RegExTagInPercent().Matches(delimeter).Select(a => { var k = a.Value; return k.Substring(1, k.Length - 1 - 1); }).ToList();

    /// <summary>
    /// въебает в каждый [разделитель], значение его внутреннего распорядителя и вернет список разделителей
    /// ведь они могут быть динамическими и применяться come<context1><context2>... 
    /// </summary>
    /// <param name="separator">один из мебольших разделителей из Code.SectionsSeparator</param>
    /// <param name="count">сколько раз встречались конкретный section</param>
    /// <param name="aSectionsDictionary"></param>
    /// <param name="cancellation"></param>
    /// <returns></returns>
    internal static List<string> ApplyContextSeparator(string separator, int count, IReadOnlyDictionary<string, IEnumerable<string>> aSectionsDictionary, CancellationToken cancellation)
    {
        // Builds one filled-in copy of the separator for each of the count items; for example,
        // separator "<%idx%>" with count 2 and idx values {"0","1"} yields ["<0>", "<1>"].
        List<string> SeparatorsDelim = [];
        // The %tag% names used inside the separator are the keys looked up in aSectionsDictionary
        // for every item.
        List<string> rold_er = TakeTheDefines(separator);
        Dictionary<string, string> separator_defines = [];
        for (int rid_I = 0; rid_I < count; rid_I++)
        {
            cancellation.ThrowIfCancellationRequested();
            foreach (string tehdifinekeyStr in rold_er)
            {
                cancellation.ThrowIfCancellationRequested();
                if (aSectionsDictionary.TryGetValue(tehdifinekeyStr, out IEnumerable<string>? vb))
                {
                    // Takes the value at position rid_I, so each listed sequence needs at least
                    // count elements or the array index throws.
                    separator_defines[tehdifinekeyStr] = vb.ToArray()[rid_I];
                }
                else
                {
                    // A tag with no entry is not left as %tag% but is filled with a visible
                    // "unknown tag (...)" marker.
                    separator_defines[tehdifinekeyStr] = "unknown tag (" + tehdifinekeyStr + ")";
                }
            }

            SeparatorsDelim.Add(ReplaceTemplate2Value(separator, separator_defines.AsReadOnly(), cancellation));
            // The map is cleared after each item so no value can leak from one item's separator
            // into the next.
            separator_defines.Clear();
        }

        return SeparatorsDelim;
    }

    /// <summary>
    /// Инкапсилирует сгенерированные коды указанными префиксом и постфиксом.
    /// </summary>
    /// 
    /// <param name="SourcesList">Список сгенерированных кодов текущей секции.</param>
    /// 
    /// <param name="PrefixDelimetersWithDefines"></param>
    /// <param name="PostfixDelimetersWithDefines"></param>
    /// 
    /// <param name="isNeedFirstDelimeter"></param>
    /// <param name="isNeedLastDelimeter"></param>
    /// <returns></returns>
    internal static string ApplyPragmaList(IEnumerable<string> SourcesList, List<string> PrefixDelimetersWithDefines, List<string> PostfixDelimetersWithDefines, bool isNeedFirstDelimeter, bool isNeedLastDelimeter) =>
        string.Join("", (SourcesList ?? Array.Empty<string>()).Select((OneString, Iterator) =>
        {
            // The prefix is skipped only for the first item when isNeedFirstDelimeter is false;
            // every other item always gets the prefix with its own index.
            string aselect = (isNeedFirstDelimeter || Iterator != 0) ? (PrefixDelimetersWithDefines?[Iterator] ?? "") : "";
            // With sources [A,B,C], prefixes [p0,p1,p2], postfixes [s0,s1,s2] and both flags
            // false, the result is "As0p1Bs1p2C", because the first prefix and the last postfix
            // are dropped.
            bool b = ((!isNeedLastDelimeter) && (Iterator == (SourcesList?.Count() ?? 0) - 1));
            // Both separator lists are indexed by item position, so each must hold at least as
            // many entries as SourcesList.
            string bselect = (b) ? "" : PostfixDelimetersWithDefines?[Iterator] ?? "";
            return aselect + OneString + bselect;
        }));

    internal static string SeparatorUnEscape(string InputSeparator)
    {
        string sep = InputSeparator;
        // Drops the opening bracket; the next step drops the closing one, so "[x]" or "<x>" passes
        // just "x" to StringUnEscape.Unescape.
        sep = sep[1..]; //[...]
        return StringUnEscape.Unescape(sep[..^1]);
    }

    internal static Dictionary<string, List<AllSectionInfo>>? CheckExtractSectionFromString(string src, string _atTask, string DestinationPath)
    {
        // Blank input returns null, as does text with no section match, since the dictionary is
        // created only on the first match.
        if (string.IsNullOrWhiteSpace(src))
            return null;

        var q = SectionRegexp().Matches(src);
        // Result maps the section name (text up to the first stop character) to every match with
        // that name, in the order found.
        Dictionary<string, List<AllSectionInfo>>? sections = null; //в %

        foreach (Match s in q.Cast<Match>())
        {
            sections ??= [];
            AllSectionInfo section_badrecord = new()
            {
                DestinationPath = DestinationPath,
                atTask = _atTask,

                PrefixSeparator = "",
                PostfixSeparator = ""
            };
            // Set only when a prefix separator is found; it adds two characters to the cut made
            // before the name is read.
            bool setHasSeparator = false;

            //[x] -- парные квадратные скобки с внутренним содержимым
            string screened_square = @"\[[^\]]+\]"; 
            // Looks for square-bracket separators inside the matched section text; square brackets
            // mark the first prefix and last postfix as required.
            var together_screened_square = Regex.Matches(s.ToString(), screened_square);

            if (together_screened_square.Count == 2)
            {
                section_badrecord.PrefixSeparator = SeparatorUnEscape(together_screened_square[0].Value);
                section_badrecord.isNeedFirstPrefixSeparator = true;
                setHasSeparator = true;

                section_badrecord.PostfixSeparator = SeparatorUnEscape(together_screened_square[1].Value);
                section_badrecord.isNeedLastPostfixSeparator = true;
            }

            if (together_screened_square.Count == 1)
            {
                // A lone bracket pair that starts within the first four characters of the match is
                // taken as the prefix; anywhere later, it is the postfix.
                if (together_screened_square[0].Index < 4)
                {
                    section_badrecord.PrefixSeparator = SeparatorUnEscape(together_screened_square[0].Value);
                    section_badrecord.isNeedFirstPrefixSeparator = true;
                    setHasSeparator = true;
                }
                else
                {
                    section_badrecord.PostfixSeparator = SeparatorUnEscape(together_screened_square[0].Value);
                    section_badrecord.isNeedLastPostfixSeparator = true;
                }
            }

            //<x> -- парные уголковые скобки с внутренним содержимым
            string screened_angle_brackets = @"\<[^\>]+\>";
            // Angle brackets are checked after square brackets, so if both kinds are present the
            // angle-bracket values and their false flags win.
            var together = Regex.Matches(s.ToString(), screened_angle_brackets);

            if (together.Count == 2)
            {
                section_badrecord.PrefixSeparator = SeparatorUnEscape(together[0].Value);
                section_badrecord.isNeedFirstPrefixSeparator = false;
                setHasSeparator = true;

                section_badrecord.PostfixSeparator = SeparatorUnEscape(together[1].Value);
                section_badrecord.isNeedLastPostfixSeparator = false;
            }

            if (together.Count == 1)
            {
                if (together[0].Index < 4) //< > в начале секции
                {
                    section_badrecord.PrefixSeparator = SeparatorUnEscape(together[0].Value);
                    section_badrecord.isNeedFirstPrefixSeparator = false;
                    setHasSeparator = true;
                }
                else
                {
                    section_badrecord.PostfixSeparator = SeparatorUnEscape(together[0].Value);
                    section_badrecord.isNeedLastPostfixSeparator = false;
                }
            }

            // The match is lower-cased before the search, so "@O" and "@o" both set the flag.
            section_badrecord.is_once = s.ToString().ToLower().Contains("@o", StringComparison.CurrentCulture);
            section_badrecord.is_unique = s.ToString().ToLower().Contains("@u", StringComparison.CurrentCulture);
            section_badrecord.is_descent = s.ToString().ToLower().Contains("@d", StringComparison.CurrentCulture);
            section_badrecord.has_path = s.ToString().ToLower().Contains("@p", StringComparison.CurrentCulture);
            section_badrecord.has_link = s.ToString().ToLower().Contains("@l", StringComparison.CurrentCulture);
#nullable disable
            var cautionSection = s.ToString();

            // For example, a one-character prefix gives 1 + 2 + 2 = 5 characters cut from the
            // start of the match; with no prefix only 2 are cut.
            int valuesOfseparatorsLen = section_badrecord.PrefixSeparator.Length + 2 + (setHasSeparator ? 2 : 0);

            cautionSection = cautionSection[valuesOfseparatorsLen..];

            // Component is the link type whenever the section has no @l flag.
            section_badrecord.link = CodeGenLinkType.Component;
            if (section_badrecord.has_link)
            {
                // The link name runs from just after "@l" up to the next character in anyOfArray
                // and must match a CodeGenLinkType description, or a SourceGeneratorException is
                // thrown.
                int rdx = cautionSection.IndexOf("@l", StringComparison.CurrentCultureIgnoreCase) + 2;
                int posOfHash = cautionSection.IndexOfAny(anyOfArray, rdx);
                if (!EnumReflection.TryGetEnumByDescription(cautionSection[rdx..posOfHash], out CodeGenLinkType rhn))
                    throw new SourceGeneratorException(Strings.UnknownEnumValue);
                
                section_badrecord.link = rhn;
            }

            // Position and length refer to the full match in src, so callers can locate and
            // replace the whole section text.
            section_badrecord.size = s.Length;
            section_badrecord.pos = s.Index;
            // Keeps the raw match text, with flags and separators, not just the bare name.
            section_badrecord.name = s.ToString(); // not %name%; but name with additional text

            // Whatever is left of the first anyOfArray character becomes the section's name and
            // dictionary key.
            cautionSection = cautionSection[..cautionSection.IndexOfAny(anyOfArray)]; //отрезать все что справа и после # _ @ #


            // A name such as "a#b" is marked as split, and each part gets its own entry in
            // sections2values, starting empty.
            if (cautionSection.Contains('#'))
            {
                section_badrecord.has_split = true;
                string[] sections_in_match_str = cautionSection.Split('#');
                section_badrecord.sections2values = [];
                foreach (string sasa in sections_in_match_str)
                    section_badrecord.sections2values[sasa] = "";

                // Split sections are still grouped under the whole "a#b" string, not under their
                // parts.
                if (sections.TryGetValue(cautionSection, out var section_in_sections))
                    section_in_sections.Add(section_badrecord);
                else
                    sections[cautionSection] = [section_badrecord];
            }
            else
            {

                section_badrecord.has_split = false;
                if (sections.TryGetValue(cautionSection, out var section_in_sections))
                    section_in_sections.Add(section_badrecord);
                else
                    sections[cautionSection] = [section_badrecord];
            }

#nullable restore               
        }
        // Null when no section matched, never an empty dictionary.
        return sections;
    }


    /// <summary>
    /// иногда, секции в генераторе, генерят свой #define с именем nname_of_size, который указывает
    /// сколько индивидуальных секций было обработано, например массивов, которые в одну строку генерили свое #define,
    /// но при этом все остальное, что свернуто в одну линию - хз как двинуть, но точно же => сколько массивов с #define nname_of_size
    /// сделано - такое количество обработаных секций "массив" уже показано.
    /// </summary>
    /// <param name="nameOfTag">имя секции, относительно которой происходила замена</param>
    /// <param name="sourceText">текст с тегом, который требуется заменить</param>
    /// <param name="currentSectionName"></param>
    /// <param name="currentSectionInstanceName"></param>
    /// <param name="code_sections">все, на данную замену, обработанные и у них есть генерированный код секции генаратора.</param>
    /// <returns></returns>
    internal static string ReplaceNTag(string nameOfTag, string sourceText, string currentSectionName, string currentSectionInstanceName, IEnumerable<Dictionary<string, string>> code_sections)
    {
        //process just 1st section, coz she  cannot be unique or once

        int k = code_sections.Where(x => x.TryGetValue("name", out string id) && (id ?? "??") == currentSectionName)
            .TakeWhile(y => y.TryGetValue("instance_name", out string id) && (id != currentSectionInstanceName))
            .Count();

        // The count is how many sections with the current name come before the entry whose
        // instance_name equals the current instance; sections with instances a, b, c and current c
        // give "2". Counting stops at the first section lacking instance_name.
        return sourceText.Replace("%" + nameOfTag + "%", k.ToString());
    }

    internal static string ReplaceNumOf(string sourceText, ReadOnlyCollection<Dictionary<string, string>> code_sections, CancellationToken cancel = default)
    {
        // Repeats until no match is left, because each pass rewrites only the first match found,
        // replacing every identical copy of it.
        Regex txt = NumOfRegExp();
        while (txt.Match(sourceText).Success)
        {
            cancel.ThrowIfCancellationRequested();
            Match m = txt.Match(sourceText);
            var the_last_one = m.ToString();
            // The section name is taken by dropping the first ten and last three characters of the
            // match.
            string SectionName = the_last_one[10..^3];//отрезать %numof_
            int count = 0;
            // Counts keys that start with the name in every processed dictionary; keys "arr0" and
            // "arr1" in one and "arr" in another give 3. A null dictionary throws.
            foreach (Dictionary<string, string> section in code_sections)
            {
                foreach (var section_in_dict in section ?? throw new SourceGeneratorException(Strings.GotEmptySectionOfProcessed))
                {
                    if (section_in_dict.Key.StartsWith(SectionName))
                    {
                        count++;
                    }
                }
            }

            // All copies of the same match text are replaced in one go.
            sourceText = sourceText.Replace(m.ToString(), count.ToString(), StringComparison.CurrentCulture);
        }

        return sourceText;
    }

    internal static string ReplaceSumOf(string sourceText, ReadOnlyCollection<Dictionary<string, string>> code_sections, CancellationToken cancel = default)
    {
        Regex txt = SumOfRegExp();
        while (txt.Match(sourceText).Success)
        {
            cancel.ThrowIfCancellationRequested();
            Match m = txt.Match(sourceText);//no matches in text should cause no replaces
            var the_last_one = m.ToString();
            // The name is cut out of the match the same way as in ReplaceNumOf.
            string SectionName = the_last_one[10..^3];
            int sum = 0;
            foreach (Dictionary<string, string>? section in code_sections)
            {
                foreach (var section_in_dict in section ?? throw new SourceGeneratorException(Strings.GotEmptySectionOfProcessed))
                {
                    // Unlike ReplaceNumOf, only keys exactly equal to the name count, and it is
                    // their values that are added.
                    if (section_in_dict.Key.Equals(SectionName))
                    {
                        // Values "5" and "7" under the name give 12; any value that is not an
                        // integer aborts the expansion with an exception.
                        if (int.TryParse(section_in_dict.Value, out int readedNumber))
                            sum += readedNumber;
                        else
                            throw new SourceGeneratorException("SumOF one member [" + section_in_dict.Value + "] Convert to int error");
                    }
                }
            }

            // Each distinct match text is replaced everywhere; the loop then looks for the next
            // one.
            sourceText = sourceText.Replace(m.ToString(), sum.ToString(), StringComparison.CurrentCulture);
        }


        return sourceText;
    }

    /// <summary>
    /// Извлекает из текста определения вида %key% и их значения.
    /// </summary>
    /// <param name="src"></param>
    /// <param name="predefined_and_return"></param>
    /// <param name="doRemoveTag"></param>
    /// <param name="cancel"></param>
    /// <returns></returns>
    internal static string ExtractDefines(string src, ref Dictionary<string, string> predefined_and_return, bool doRemoveTag, CancellationToken cancel)
    {
#nullable disable
        // Match positions come from the original text; the removal step below keeps the text
        // length the same so these positions stay valid.
        var klo = RegExTagDefine().Matches(src).Cast<Match>();
        foreach (Match match in klo)
        {
            cancel.ThrowIfCancellationRequested();
            // The greedy pattern spans from the first '%' to the last one in the statement, so a
            // statement holding one key yields one match.
            string definekeystr = @"\%(.)+\%";

            string DefinesStatement = src.Substring(match.Index, match.Length);
            var tehdifinekey = Regex.Matches(DefinesStatement, definekeystr);

            //only 1 define in 1 statement
            if (tehdifinekey.Count == 1)
            {
                var tehdifinekeystr = tehdifinekey[0].ToString();
                var tehdifinekeystr_t = tehdifinekeystr[1..^1];
                // The value starts 12 characters plus the key length into the statement and stops
                // one character before its end.
                var mess = DefinesStatement.Substring((12 + tehdifinekeystr_t.Length), DefinesStatement.ToString().Length - (13 + tehdifinekeystr_t.Length));
                // A key already in the caller's dictionary is overwritten, so later statements win
                // over earlier ones and over predefined values.
                predefined_and_return[tehdifinekeystr_t] = mess;
            }

            // The statement is blanked with spaces of equal length, not cut out, so later match
            // positions and the text's layout are kept.
            if (doRemoveTag)
            {
                // if its statement only
                src = src.Remove(match.Index, match.Length);
                string space_s = "";
                for (int h = 0; h < match.Length; h++)
                    space_s += " ";
                src = src.Insert(match.Index, space_s);
            }
        }
#nullable restore
        return src;
    }


    private static bool IsEQNameOrParent(Dictionary<string, string> TheSection, string TheName, bool FindParent)
    {
        // In parent mode only the "parent" entry is compared; a section without one never matches.
        if (FindParent)
        {
            if (TheSection.TryGetValue("parent", out string TheParent))
                return (TheParent ?? "??") == TheName;
            else
                return false;
        }
        // A null instance_name is compared as "??".
        if (TheSection.TryGetValue("instance_name", out string MayOneItem) && (MayOneItem ?? "??") == TheName)
            return true;

        return false;
    }

    private static string InstanceNameForSection(Dictionary<string, string> TheSection)
    {
        // Sections without an instance_name all share the "??" name in the exclusion check.
        if (TheSection.TryGetValue("instance_name", out string TheName))
            return TheName ?? "??";

        return "??";
    }

    private static ReadOnlyCollection<Dictionary<string, string>> GetAllExceptBrothersAndTheirsChildren(string TheCurrentInstance, List<Dictionary<string, string>> InSections, CancellationToken cancel)
    {
        // Result starts with the current instance and its descendants, followed by every section
        // outside the current instance's parent family.
        Collection<Dictionary<string, string>> RetColection = []; //ref collection, returned collection without TheCurrentInstance and its children
        List<string> TheOtherSections = [];
        string TheParrent = null;
        List<string> TheChilderns2instance = [];
        foreach (Dictionary<string, string> TheSection in InSections)
        {
            // A null current instance uses a sentinel name that no section is expected to carry,
            // so nothing matches and every section is returned.
            if (IsEQNameOrParent(TheSection, TheCurrentInstance ?? "::nonono", false))
            {
                RetColection.Add(TheSection);
                // The list of the current instance and its descendants starts with the instance
                // itself.
                string ThisChildInstance = TheSection["instance_name"];
                TheChilderns2instance.Add(ThisChildInstance);

                //now finds all the chidrens of TheCurrentInstance
                bool ri = true;
                // Each pass adds at most one new child per section, so the scan repeats until a
                // full pass finds none, which collects grandchildren at any depth.
                while (ri)
                {
                    cancel.ThrowIfCancellationRequested();
                    ri = false;

                    foreach (Dictionary<string, string> ThisSection in InSections)
                    {
                        cancel.ThrowIfCancellationRequested();
                        foreach (string ThisInstance in TheChilderns2instance)
                        {
                            cancel.ThrowIfCancellationRequested();
                            ThisSection.TryGetValue("instance_name", out string yoChildName);
                            if (IsEQNameOrParent(ThisSection, ThisInstance, true) && yoChildName != null && !TheChilderns2instance.Contains(yoChildName))
                            {
                                RetColection.Add(ThisSection);
                                TheChilderns2instance.Add(ThisSection["instance_name"]);

                                ri = true;
                                // The break leaves the loop over the list of known names, which
                                // was just extended and cannot keep being enumerated.
                                break;
                            }
                        }
                    }
                }
                // The parent of the current instance decides whether its siblings are excluded
                // below.
                TheSection.TryGetValue("parent", out TheParrent);
                //Сюда закидываются все семейство, инстанса [TheCurrentInstance]
                if (string.IsNullOrEmpty(TheParrent))
                    TheOtherSections.Add(TheSection["instance_name"]);  //Для последующих исключений чисто родителей

                // The current instance and all its descendants are kept out of the second pass,
                // since they were already added at the front.
                TheOtherSections.AddRange(TheChilderns2instance);  //Для последующих исключений чисто детей
                // Only the first section with the current instance name is processed.
                break;
            }
        }


        // For example, with A, B(parent A), C(parent A), D(parent B) and E, current B yields B, D,
        // A, E: the siblings under A are excluded but A itself stays.
        if (!string.IsNullOrEmpty(TheParrent))
            TheOtherSections.AddRange(TakeAllForThisParent(TheParrent, InSections.AsReadOnly()));


        // Everything not excluded is appended in the original input order.
        foreach (Dictionary<string, string> TheSection in InSections)
        {
            if (TheOtherSections.Contains(InstanceNameForSection(TheSection)) == false)
                RetColection.Add(TheSection);
        }

        return RetColection.AsReadOnly();
    }

    internal static IEnumerable<string> TakeAllForThisParent(string parent_id, ReadOnlyCollection<Dictionary<string, string>> previosDeclaredSections_in)
    {

        // Collects the instance names of every descendant of parent_id, depth first: each child is
        // followed by its own descendants.
        List<string> previousFamileParents = [];
        foreach (Dictionary<string, string> thissectioncheck in previosDeclaredSections_in)
        {
            if (thissectioncheck.TryGetValue("parent", out string thisParent))
            {
                // A null parent value is compared as an empty string.
                if (parent_id == (thisParent ?? ""))
                {
                    if (thissectioncheck.TryGetValue("instance_name", out string Myinstance))
                    {
                        previousFamileParents.Add(Myinstance);
                        // Recursion walks down the parent links until a section has no children.
                        previousFamileParents.AddRange(TakeAllForThisParent(Myinstance, previosDeclaredSections_in));
                    }
                }
            }
        }
        return previousFamileParents.AsEnumerable();
    }

}
