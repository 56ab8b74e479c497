/*
 * Builds, one project node at a time, the dictionary of generated texts and file contents for
 * controller sources and headers. Visit rebuilds the shared _replace_dict from earlier section
 * keys, the global environment and the component's interface names, and resolves the target's
 * global templates. It then calls TakeChannalsDictionaries, which walks every IO configuration and
 * channel through GetSectionForChannel, filling _replace_dict with per-channel keys such as
 * "min(2)" and collecting linked input and output variables. Placeholders are resolved by
 * ReplaceTemplate2Value, carets first and then percent tags, and sizes by ReplaceAlign.
 * ApplyForAllSections then copies tagged template sections into the result, and finally ST header
 * and source files are produced under paths built by GetNameFileForStCode. Because every helper
 * reads and writes _replace_dict, the order of these steps decides which keys a template can see.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using SourceGenerator.Domain.Logger;
using SourceGenerator.Infrastructure.Project;
using SourceGenerator.Infrastructure.Target;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Properties;

namespace SourceGenerator.Domain.SourcesGen
{
    //Visitor for ProjectLeaf transforming them into
    //List of Code Generation dictionaries
    //IMPORTANT:
    //      To avoid confusing of configuration-in-memory with actual file configuration -
    //      descendant classes must use .Net formatting for numbers like "F5", and decimal separator must be "."(dot)
    //      as most common
    internal partial class SourceGeneratorLeafVisitor : IVisitor
    {
        #region Constructor

        /// <summary>
        /// Stores the inputs as given. _replace_dict starts empty here and is replaced at the start
        /// of every Visit call, so whatever it holds is only valid for the node currently being
        /// visited.
        /// </summary>
        public SourceGeneratorLeafVisitor(IEnumerable<ProjectNodeInternal>     project_leafs, 
                                           TargetTemplate                       target,
                                           IReadOnlyDictionary<string, string>  enviroment,
                                           IReadOnlyDictionary<string, IEnumerable<ProjectNodeInternalProgramm>> tasks2programs,
                                           CancellationToken                    cancellationToken,
                                           ISourceGenLogger?                    logger = null)
        {
            cancel        = cancellationToken;
            Logger        = logger;
            ProjectLeafs  = project_leafs;
            Environment   = enviroment;
            Target        = target;
            _replace_dict = new();
            KnownPrograms = tasks2programs;

            logger?.Log(Strings.LoggerCreated);

            // The separator of the current culture, not the invariant one, is stored here and
            // later passed to IfDefEqEtc.ApplyIfANYThisLevel when ST files are processed.
            var invarCult = System.Globalization.CultureInfo.CurrentCulture;
            CurrentLocaleDecimalSeparator = invarCult.NumberFormat.NumberDecimalSeparator;
        }

        #endregion

        #region Internals

        public ISourceGenLogger? Logger
        {
            get => _logger;
            set => _logger = value;
        }

        public TargetTemplate? Target
        {
            get => _target;
            set => _target = value;
        }

        /// <summary>
        /// Finds the component in the target tree by component Id. A null id or a missing target
        /// gives null, and SingleOrDefault throws if the tree holds the same Id twice.
        /// </summary>
        internal TargetLeafAndTemlates? GetTargetComponentByID(string? id)
        {
            if (id is    null) return null;
            if (Target is null) return null;
            return Target.TargetTree.SingleOrDefault(x => x.Leaf.Component.Id == id);
        }

        /// <summary>
        /// Finds the project node with this Id among the leaves given to the constructor. A null id
        /// gives null, and a duplicated Id makes SingleOrDefault throw.
        /// </summary>
        internal ProjectNodeInternal? GetProjectNode(string? _id) 
        {
            if (_id is null)            return null;
            if (ProjectLeafs is null)   return null;
            return ProjectLeafs.SingleOrDefault(x => x.Id == _id);
        }

        #endregion

        #region Query&Internal methods

        /// <summary>
        /// Matches caret placeholders such as ^len^, ^len--^ or ^len++^: a word name followed by
        /// either minus signs or plus signs, never a mix. ReplaceTemplate2Value turns each match
        /// into the stored number shifted by the count of signs.
        /// </summary>
        [GeneratedRegex(@"\^[\w]+(([\-])*|([\+])*)\^")]
        internal static partial Regex CaretTag();

        
        /// <summary>
        /// Matches %align&lt;N&gt;.&lt;key&gt;% tags. The key may hold dots, parentheses and
        /// carets, so "%align4.type_size(^index^)%" is a single match.
        /// </summary>
        [GeneratedRegex(@"\%align[0-9]+\.[\w_\.\(\)\^]+\%")]
        private static partial Regex AlignTag();

        /// <summary>
        /// Matches %key% placeholders whose key holds word characters, dots, parentheses or stars,
        /// such as %type(0)%. A space or a percent sign ends the candidate.
        /// </summary>
        [GeneratedRegex(@"\%([\w_\(\)\.\*])+\%")]
        private static partial Regex DefineTag();

        /// <summary>
        /// Matches the prefix "%bytecode(*)." or "%bytecode(&lt;digits&gt;).". Visit reads the name
        /// that follows it, up to the next opening parenthesis.
        /// </summary>
        [GeneratedRegex(@"\%bytecode\((\*|([0-9])+)\)\.")]
        private static partial Regex ByteCodeRegex();

        /// <summary>
        /// Builds a mask that clears the low count bits; for example, count 2 gives 0xFFFFFFFC. C#
        /// takes a uint shift count modulo 32, so count 32 gives uint.MaxValue.
        /// </summary>
        private static uint SHL_MASK(uint count)
        {
            return uint.MaxValue << (int)count;
        }

        /// <summary>
        /// Rewrites every %align&lt;N&gt;.&lt;key&gt;% tag as the key's value rounded up to a
        /// multiple of N. Each pass handles the first remaining tag and either replaces it with a
        /// number or removes it, so no tag survives and the loop ends. The token lets long texts be
        /// cancelled.
        /// </summary>
        internal string ReplaceAlign(string  sourceText, 
                                     CancellationToken token = default) 
        {
            if (string.IsNullOrEmpty(sourceText))   return sourceText; 

            while (true)
            {
                token.ThrowIfCancellationRequested();
                var match = AlignTag().Match(sourceText);

                if (match.Success)
                {
                    var typenameAlign = match.Groups[0].Captures[0];
                    // The alignment is the text between "%align" (six characters) and the first
                    // dot, so "%align8.size%" gives "8". The key is the text after that dot
                    // without the closing percent sign, here "size".
                    var align         = typenameAlign.Value.ToString().Substring(6, typenameAlign.Value.ToString().IndexOf('.') - 6);
                    var variableName  = typenameAlign.Value.ToString().Substring(typenameAlign.Value.ToString().IndexOf('.') + 1, typenameAlign.Value.ToString().Length-2-typenameAlign.Value.ToString().IndexOf('.'));

                    // Caret placeholders inside the key are resolved before lookup, so
                    // "type_size(^index^)" becomes "type_size(3)" when index is 3.
                    variableName = ReplaceTemplate2Value(variableName);

                    // Only keys present in _replace_dict are replaced. A missing key sends control
                    // to the else branch, which deletes the tag and puts nothing in its place.
                    if (_replace_dict.TryGetValue(variableName, out var valFor))
                    {
                        // A stored value or an alignment that is not an unsigned integer drops the
                        // tag instead of failing, and the loop moves on to the next tag.
                        if (!uint.TryParse(valFor, out uint tnB))
                        {
                            sourceText = sourceText.Remove(typenameAlign.Index, typenameAlign.Length);
                            continue;
                        }

                        if (!uint.TryParse(align, out uint alB))
                        {
                            sourceText = sourceText.Remove(typenameAlign.Index, typenameAlign.Length);
                            continue;
                        }

                        // Odd alignments above 1 throw; alignments of 0 and 1 leave the value
                        // unrounded.
                        if (alB > 1 && alB % 2 != 0)
                            throw new SourceGeneratorException(Strings.WrongOddAlign);

                        // Rounds up with a mask: value 5 with alignment 4 gives log2 = 2 and the
                        // mask ...11111100, so (5 + 3) & mask = 8. A value of 8 stays 8.
                        var bitMask = alB > 1 ? SHL_MASK(Convert.ToUInt32(Math.Log2(alB))) : uint.MaxValue;

                        long newData = ((alB == 0 || alB == 1) ? tnB : ((tnB + alB - 1) & bitMask));

                        sourceText = sourceText.Remove(typenameAlign.Index, typenameAlign.Length);
                        sourceText = sourceText.Insert(typenameAlign.Index, newData.ToString());
                    }
                    else // without replace
                        sourceText = sourceText.Remove(typenameAlign.Index, typenameAlign.Length);
                }
                else
                    break;
            }

            return sourceText;
        }



        /// <summary>
        /// Delegates to SourcesGenInternal.ExtractDefines with this visitor's cancellation token.
        /// The dictionary is passed by reference, so whatever that method stores in it is seen by
        /// later placeholder lookups.
        /// </summary>
        internal string ExtractDefines(string src, ref Dictionary<string, string> _replace_dict_in)
        {
            return SourcesGenInternal.ExtractDefines(src, ref _replace_dict_in, true, cancel);
        }

        // So fragile for SANITIZE values!
        internal static string ExtractTextForTag(string TemplateTextWithTags, string TagForSearch, out bool IsSectionExists)
        {
            // Returns the text between the first "<tag>" and the first "</tag>"; for example,
            // "a<x>12</x>b" with tag "x" gives "12". A null text or a missing opening tag gives ""
            // with IsSectionExists false. An opening tag without any closing tag throws. A closing
            // tag placed before the opening one gives "" with false. An empty section such as
            // "<x></x>" still counts as existing.
            IsSectionExists = false;

            if (TemplateTextWithTags is null) return "";

            string TagForSearchOpening = "<" + TagForSearch + ">";
            string TagForSearchClosing = "</" + TagForSearch + ">";

            int index_open = TemplateTextWithTags.IndexOf(TagForSearchOpening);

            if (index_open == -1) return "";

            int index_close = TemplateTextWithTags.IndexOf(TagForSearchClosing);

            if (index_close == -1) throw new SourceGeneratorException(Strings.UnClosedTag + TagForSearchOpening);

            if (index_close - index_open - TagForSearchOpening.Length < 0) return "";

            IsSectionExists = true;

            return TemplateTextWithTags.Substring(index_open + TagForSearchOpening.Length, index_close - index_open - TagForSearchOpening.Length);
        }


        // We shoud use local _replace_dict to avoid 
        // mixing up with $-sections
        internal string ReplaceTemplate2Value(string src, Dictionary<string, string>? addDictionary=null)
        {
            // Resolves placeholders in two passes, caret tags first and then %key% tags, so
            // "%type(^index^)%" becomes "%type(3)%" and then the stored type. Lookups try
            // _replace_dict first and use addDictionary only for keys it lacks. Tags with unknown
            // keys stay in the text unchanged.
            if (string.IsNullOrEmpty(src)) return src;

            int start_at = 0;

            if (src.Length == 0) return src;

            while (true)
            {
                cancel.ThrowIfCancellationRequested();
                if (start_at >= src.Length) break;
                var match = CaretTag().Match(src, start_at); // ^ икс ^
                if (!match.Success) break;

                var typenameCaret = match.Groups[0].Captures[0];

                // The search restarts three characters past the start of the match. Because the
                // replacement uses string.Replace, every identical tag in the text is rewritten at
                // once, and an unresolved tag is passed over.
                start_at = typenameCaret.Index + 3;
                int end_caret = typenameCaret.Value.ToString().IndexOf('^', 2);

                // Each trailing sign shifts the value by one. In "^len--^" the closing caret is at
                // 6 and the first minus at 4, so misalign is -2 and the name ends at 4, giving
                // "len". "^len++^" gives +2, so a stored len of 10 becomes 12.
                int misalign = 0;

                if (typenameCaret.Value.IndexOf('-') > 0)
                {
                    misalign = -(end_caret - typenameCaret.Value.IndexOf('-'));
                    end_caret = typenameCaret.Value.IndexOf('-');
                }

                if (typenameCaret.Value.IndexOf('+') > 0)
                {
                    misalign = (end_caret - typenameCaret.Value.IndexOf('+'));
                    end_caret = typenameCaret.Value.IndexOf('+');
                }

                var typenameForReplace = typenameCaret.Value.ToString().Substring(1, end_caret - 1);

                if (_replace_dict.TryGetValue(typenameForReplace, out var valFor))
                {
                    // Only integer values replace a caret tag; a non-numeric stored value leaves
                    // the tag in place.
                    if (int.TryParse(valFor, out int v))
                        src = src.Replace(typenameCaret.Value, (v + misalign).ToString());
                }
            }


            // Percent tags are resolved only after all carets, so any key built from carets
            // already holds its numbers.
            start_at = 0;

            while (true)
            {
                cancel.ThrowIfCancellationRequested();
                if (start_at >= src.Length) break;
                var match = DefineTag().Match(src, start_at);

                if (!match.Success) break;

                var r = match.Groups[0].Captures[0];

                start_at = r.Index + 3;
                int end_caret = r.Value.ToString().IndexOf('%', 2);

                // The key is the text between the two percent signs, so "%type(0)%" gives
                // "type(0)". A null stored value is written as an empty string.
                string key = r.Value.ToString().Substring(1, end_caret - 1);
                if (_replace_dict.TryGetValue(key, out var val))
                    src = src.Replace(r.Value, val ?? "");
                else if (addDictionary != null && addDictionary.TryGetValue(key, out var val2))
                    src = src.Replace(r.Value, val2 ?? "");
            }

            return src;
        }

        /// <summary>
        /// Returns the node's own instance name when it is a task, else its parent's when the
        /// parent is a task, else DefaultTaskName. Ancestors above the parent are not searched.
        /// </summary>
        public static string GetTaskName(ProjectNodeInternalInstanced? nod)
        { 
            return (nod as ProjectNodeInternalTask)?.InstanceName ?? (nod?.Parent as ProjectNodeInternalTask)?.InstanceName ?? DefaultTaskName;
        }

        /// <summary>
        /// Fallback task name used by GetTaskName and for variable links whose property has no
        /// SyncTask.
        /// </summary>
        public static string DefaultTaskName = "system_task";

        /// <summary>
        /// Fills the minimum, maximum and default of an IEC 61131 type name from the matching .NET
        /// type's MinValue and MaxValue fields and its default instance. Names starting with
        /// "ref_to " or "pointer to " are treated as Int64. STRING and WSTRING forms, also with a
        /// length such as "string[20]", get empty quoted literals. Unknown names return false with
        /// the outputs untouched, and a default already supplied is kept.
        /// </summary>
        private static
            bool IEC61131TypeMinMax(string?  in_type, ref string? theMinOfType, ref string? theMaxOfType, ref string theDefOfType)
        {
            if (in_type is null) return false;

            Type? _asTestResTypeRaw =
                in_type?.ToLower() switch
                {
                    "bool" => typeof(bool),
                    "byte" => typeof(byte),
                    "sint" => typeof(sbyte),
                    "usint" => typeof(byte),
                    "word" => typeof(UInt16),
                    "int" => typeof(Int16),
                    "uint" => typeof(UInt16),
                    "dword" => typeof(UInt32),
                    "dint" => typeof(Int32),
                    "udint" => typeof(UInt32),
                    "real" => typeof(float),
                    "lword" => typeof(UInt64),
                    "lint" => typeof(Int64),
                    "ulint" => typeof(UInt64),
                    "lreal" => typeof(double),
                    "string" => null,
                    "wstring" => null,
                    "time" => typeof(TimeOnly),
                    "tod" => typeof(TimeOnly),
                    "time_of_day" => typeof(TimeOnly),
                    "date" => typeof(DateOnly),
                    "date_and_time" => typeof(DateTime),
                    "dt" => typeof(DateTime),
                    "ltime" => typeof(TimeOnly),
                    "ltod" => typeof(TimeOnly),
                    "ltime_of_day" => typeof(TimeOnly),
                    "ldate" => typeof(DateOnly),
                    "ldate_and_time" => typeof(DateTime),
                    "ldt" => typeof(DateTime),
                     _    => null
                    };

            Type? _asTestPtr = ((in_type?.StartsWith("ref_to ") == true) || ((in_type?.StartsWith("pointer to ") == true)))? typeof(Int64):_asTestResTypeRaw;
            Type? _asRes = _asTestPtr;

            if (_asRes is null)
            { // maybe a string?
                if (((in_type ?? "").ToLower().StartsWith("string[")) || ((in_type ?? "").ToLower() == "string"))
                {
                    theMinOfType = "''";
                    theMaxOfType = "''";
                    theDefOfType = "''";
                    return true;
                }

                if (((in_type ?? "").ToLower().StartsWith("wstring[")) || ((in_type ?? "").ToLower() == "wstring"))
                {
                    theMinOfType = "\"\"";
                    theMaxOfType = "\"\"";
                    theDefOfType = "\"\"";
                    return true;
                }

                return false;
            }

            try
            {
                // The static fields are read by reflection. A type without them, such as bool,
                // leaves min and max null, and any reflection failure returns false.
                theMinOfType = _asRes?.GetField("MinValue")?.GetValue(null)?.ToString();
                theMaxOfType = _asRes?.GetField("MaxValue")?.GetValue(null)?.ToString();

                // The default is a new instance of the type, so numbers give "0" and bool gives
                // "False". It is created only when no default was passed in.
                if (_asRes is not null && theDefOfType is null)
                    theDefOfType = System.Activator.CreateInstance(_asRes ?? typeof(string))?.ToString();
            }
            catch
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Resolves the limits and default for a channel type. The component's InternalTypes record
        /// of the same name is preferred over the built-in IEC table. For the default, a value
        /// passed in wins, then the record's Default, then the first ValuesSet entry, then the
        /// built-in default. Min takes the record's Min, then the first ValuesSet entry, then the
        /// built-in minimum; Max does the same with the last entry. The type name is returned
        /// unchanged.
        /// </summary>
        internal static string GetTypeFromInternal(string theType, TargetLeafAndTemlates? targetComponent, ref string default_value, ref string theMin, ref string theMax)
        { 
            string _dvas = default_value;
            string? _mina = null;
            string? _maxa = null;

            IEC61131TypeMinMax(theType, ref _mina, ref _maxa, ref _dvas);
            // SingleOrDefault throws if the component declares the same internal type name twice.
            InternalType? InternalTypeRecord = targetComponent?.Leaf.Component.InternalTypes?.SingleOrDefault(x => x?.TypeName == theType);

            if (default_value is null) {
                if (((InternalTypeRecord?.Default as JsonElement?)?.ToString()) != null)
                    default_value = InternalTypeRecord?.Default.GetValueOrDefault().ToString();
                else if ((InternalTypeRecord?.ValuesSet?.FirstOrDefault()?.Value?.ToString()) != null)
                    default_value = InternalTypeRecord?.ValuesSet?.FirstOrDefault()?.Value?.ToString();
                else                
                    default_value = _dvas;
            }

            if ((InternalTypeRecord?.Min as JsonElement?)is not null) theMin = (InternalTypeRecord!.Min as JsonElement?).GetValueOrDefault().ToString();
            else if ((InternalTypeRecord?.ValuesSet?.FirstOrDefault()?.Value) != null) theMin = InternalTypeRecord?.ValuesSet?.FirstOrDefault()?.Value?.ToString();
            else theMin = _mina;

            if ((InternalTypeRecord?.Max as JsonElement?) is not null) theMax = (InternalTypeRecord!.Max as JsonElement?).GetValueOrDefault().ToString();
            else if ((InternalTypeRecord?.ValuesSet?.LastOrDefault()?.Value) != null) theMax = InternalTypeRecord?.ValuesSet?.LastOrDefault()?.Value?.ToString();
            else theMax = _maxa;

            return theType;
        }

        /// <summary>
        /// Produces a literal for a value of the given type. A null default is first filled by
        /// GetTypeFromInternal, which also sets theMin and theMax. With treatAsVariable, the linked
        /// value is replaced by the default, so only the default counts. Strings and enums return
        /// the value as is, or the default when the value is empty, and unknown types return the
        /// default.
        /// </summary>
        internal static string TakeDefaultValue(TargetLeafAndTemlates targetComponent, string LinkedVarOrValue, bool treatAsVariable, string defautValue, string typeIn, ref string theMin, ref string theMax)
        {
            ArgumentNullException.ThrowIfNull(targetComponent, nameof(targetComponent));

            if (treatAsVariable)
                LinkedVarOrValue = defautValue;

            var gfs = GetTypeFromInternal(typeIn, targetComponent, ref defautValue, ref theMin, ref theMax);

            switch (gfs?.ToLower() ?? "")
            {
                case ("bool"):
                // For bool, the integer types, real and lreal, the linked value is parsed with the
                // type's .NET parser, and on failure the default is parsed instead. If both fail,
                // the type's zero value comes out; for example, "abc" for INT with default "x"
                // gives "0".
                if (bool.TryParse(LinkedVarOrValue, out bool lres))
                        return lres.ToString();
                    else                    {
                        bool.TryParse(defautValue, out lres);
                        return lres.ToString();
                    }
                case ("byte"):
                case ("usint"):
                if (byte.TryParse(LinkedVarOrValue, out byte dres))
                        return (dres).ToString();
                    else
                    {
                        byte.TryParse(defautValue, out dres);
                        return (dres).ToString();
                    }
                case ("sint"):
                if (sbyte.TryParse(LinkedVarOrValue, out sbyte dresi))
                        return (dresi).ToString();
                    else
                    {
                        sbyte.TryParse(defautValue, out dresi);
                        return (dresi).ToString();
                    }
                case ("word"):
                case ("uint"):
                if (UInt16.TryParse(LinkedVarOrValue, out UInt16 dresu))
                        return (dresu).ToString();
                    else
                    {
                        UInt16.TryParse(defautValue, out dresu);
                        return (dresu).ToString();
                    }
                case ("int"):
                if (Int16.TryParse(LinkedVarOrValue, out Int16 dresus))
                        return (dresus).ToString();
                    else
                    {
                        Int16.TryParse(defautValue, out dresus);
                        return (dresus).ToString();
                    }
                case ("dword"):
                case ("udint"):
                if (UInt32.TryParse(LinkedVarOrValue, out UInt32 tresu))
                        return (tresu).ToString();
                    else
                    {
                        UInt32.TryParse(defautValue, out tresu);
                        return (tresu).ToString();
                    }
                case ("dint"):
                if (Int32.TryParse(LinkedVarOrValue, out Int32 tresus))
                        return (tresus).ToString();
                    else
                    {
                        Int32.TryParse(defautValue, out tresus);
                        return (tresus).ToString();
                    }
                case ("lword"):
                case ("ulint"):
                if (UInt64.TryParse(LinkedVarOrValue, out UInt64 intres))
                        return (intres).ToString();
                    else
                    {
                        UInt64.TryParse(defautValue, out intres);
                        return (intres).ToString();
                    }
                case ("lint"):
                if (Int64.TryParse(LinkedVarOrValue, out Int64 intress))
                        return (intress).ToString();
                    else
                    {
                        Int64.TryParse(defautValue, out intress);
                        return (intress).ToString();
                    }
                case ("real"):
                if (float.TryParse(LinkedVarOrValue, out float dintress))
                        return (dintress).ToString();
                    else
                    {
                        float.TryParse(defautValue, out dintress);
                        return (dintress).ToString();
                    }
                case ("lreal"):
                if (double.TryParse(LinkedVarOrValue, out double dpres))
                        return (dpres).ToString();
                    else
                    {
                        double.TryParse(defautValue, out dpres);
                        return (dpres).ToString();
                    }
                case ("enum"):
                case ("string"):
                    if (string.IsNullOrEmpty(LinkedVarOrValue))   
                        return defautValue ?? "''";
                    else
                        return LinkedVarOrValue;
                case ("wstring"):
                    if (string.IsNullOrEmpty(LinkedVarOrValue)) 
                        return defautValue ?? "\"\"";
                    else
                        return LinkedVarOrValue;
                default:
                    return defautValue ?? "";
            }
        }

        #region CornerCase

        /// <summary>
        /// Joins the strings with no separator, and a null sequence gives an empty string. It
        /// merges all TEMPLATE files of a component into one text before tags are searched.
        /// </summary>
        private static string ConcatFromStringArray(IEnumerable<string>? arrayOfString) 
        {
            return string.Join(string.Empty, arrayOfString ?? Enumerable.Empty<string>());  // concat array of strings
        }

        // Произвести от экземпляра (ProjectNodeInternal) и его Подчиненных структур Словарив для разрешения конфигурационных файлов.
        // Для каждого канала, определенного в target_leaf классе TargetTemplate
        //      Порядок обработки и классификация Параметров.

        //    1) От субканалов
        //	    2) От параметров каждого канала из Property[]

        internal Dictionary<string, string> TakeChannalsDictionaries(ProjectNodeInternal InputNode, TargetLeafAndTemlates? targetComponent, List<string>? askedByteCodes, bool isPassive, ref int currentChannellAtSlave, ref int Index)
        {

            // Returns, for one node, the section texts of every IO configuration and channel,
            // keyed "cio(<id>).<section>" and "cio(<id>).ch(<index>).<section>", together with
            // JSON lists of linked variables. Along the way it fills _replace_dict with
            // per-channel keys. currentChannellAtSlave ends as the last channel Id plus one.
            Dictionary<string, string> retdictionary = new Dictionary<string, string>();

            if(targetComponent is null) throw new WrongTargetException(Strings.GotTheNullTarget);

            if (InputNode is null) throw new SourceGeneratorException(Strings.GotNullProdjectLeaf);
            // Programs and file sources have no channels, so they yield an empty dictionary.
            if (InputNode is ProjectNodeInternalProgramm || InputNode is ProjectNodeInternalFileSource) return retdictionary;

            // Make working copy on InputNode
            ProjectNodeInternal WorkingNode;
            // A task is copied into a standard node holding its Id, instance name, properties and
            // child nodes, so the code below reads properties the same way for both kinds.
            if (InputNode is ProjectNodeInternalStandard st)
                WorkingNode = st;
            else
                if (InputNode is ProjectNodeInternalTask tsk)
                WorkingNode = new ProjectNodeInternalStandard { Id           = tsk.Id,
                                                                InstanceName = tsk.InstanceName, 
                                                                Properties   = tsk.Properties, 
                                                                Nodes        = tsk.Nodes };
            else
                if (InputNode is ProjectNodeInternalStandartInstanceless stNoName)
                WorkingNode = stNoName;
            else
                throw new SourceGeneratorException(Strings.UnknowTypeOfProjectNode);

            // For every leaf we must return group of dictionaries by json-path of configuration

            var variabes_input_links  = new List<SourcesGenInternal.VariableLinkInfo>();
            var variabes_output_links = new List<SourcesGenInternal.VariableLinkInfo>();

            // The connection group of the link from the parent to this node is passed on to
            // GetSectionForChannel. A node without a parent keeps "none", and a link without a
            // group gives an empty string.
            string? groupOfTask = "none";

            if (WorkingNode.Parent is not null)                
                groupOfTask = (TargetServices.TakeLink(WorkingNode.Parent?.Id ?? "", WorkingNode.Id, Target?.TargetTree)
                             ).ConnectionsGroup ?? "";

            // a1)
            foreach (var oneConfiguration in targetComponent.Leaf.Component.IOConfiguration ?? Array.Empty<Cio_configuration>())
            {
                // Section texts come from the component's TEMPLATE files after placeholder
                // resolution. A section whose tag is absent adds nothing.
                var foundSections = from k in oneConfiguration.Sections ?? (new Dictionary<string, string>()).AsReadOnly() select k;

                foreach (var onesection in foundSections)
                {
                    // Get content of section, Like code or functionblock or define
                    var resOneSectionOfOne           = ExtractTextForTag(ReplaceTemplate2Value(ConcatFromStringArray(from t in targetComponent?.FilesContent where t?.TypeOfSource == SourceGenFileEnum.TEMPLATE
                                                                                              select t.Content)),
                                                                                              onesection.Value
                                                                                , out bool IsExtractText);

                    if (IsExtractText)
                        retdictionary["cio(" + oneConfiguration.Id.ToString() + ")." + onesection.Key] = resOneSectionOfOne;
                }

                // Configuration-level interface names get %name% and %I% replaced by the component
                // name and the node's instance number. They are then stored in _replace_dict,
                // where later sections and channels can use them.
                foreach (var variable in from x in oneConfiguration.Interfaces ?? (new Dictionary<string, string>()).AsReadOnly() select x)
                {
                    string var_add = variable.Key.Replace("%name%", targetComponent?.Leaf.Component.Name ?? Strings.UnspecifiedName);
                    string var_value = variable.Value.Replace("%name%", targetComponent?.Leaf.Component.Name ?? Strings.UnspecifiedName);

                    var_add = var_add.Replace("%I%", WorkingNode.InstanceNumber.ToString());
                    var_value = var_value.Replace("%I%", WorkingNode.InstanceNumber.ToString());

                    _replace_dict[var_add] = var_value;
                }

                // Each channal configuration of oneConfiguration
                foreach (var oneChannelConfiguration in (oneConfiguration.ChannelData ?? oneConfiguration.HiddenChannelData 
                                                             ?? throw new SourceGeneratorException(Strings.GotEmptyChannalData)).ToList())
                {
                    // Channels come from ChannelData, else from HiddenChannelData, and a
                    // configuration with neither throws. For channel Ids 0, 1 and 2,
                    // currentChannellAtSlave ends at 3.
                    currentChannellAtSlave = oneChannelConfiguration.Id + 1;

                    // In passive mode, the running Index is published as "index", and
                    // GetSectionForChannel uses it instead of the channel Id in its keys. For
                    // example, a passive node with two channels that follows one with three gets
                    // indexes 3 and 4.
                    if (isPassive) _replace_dict["index"] = (Index).ToString();

                    // Index grows before the channel is processed, so after the loop it counts the
                    // channels handled since it was last reset.
                    Index++;

                    // for every property
                    foreach (var oneChannalData in GetSectionForChannel(null, oneConfiguration, oneChannelConfiguration, 
                                                                        (WorkingNode as ProjectNodeInternalStandard)?.Properties 
                                                                        ?? (WorkingNode as ProjectNodeInternalStandartInstanceless)?.Properties, 
                                                                         targetComponent ?? throw new SourceGeneratorException(Strings.Unknown_ID_ofComponent)
                                                                        , ((WorkingNode as ProjectNodeInternalInstanced)?.InstanceName)
                                                                        , WorkingNode.InstanceNumber
                                                                        , groupOfTask
                                                                        , ref variabes_input_links
                                                                        , ref variabes_output_links))
                        retdictionary[oneChannalData.Key] = oneChannalData.Value;
                }
            }

            // Make JSOON-string for upper analysis

            if (variabes_output_links.Count > 0)
            {
                // Links are stored as JSON under "linkvars_output" and "linkvars_input", but only
                // when the list is non-empty, so a missing key means there were no links.
                string varsout_json = System.Text.Json.JsonSerializer.Serialize(variabes_output_links, typeof(List<SourcesGenInternal.VariableLinkInfo>));
                retdictionary["linkvars_output"] = varsout_json;
            }

            if (variabes_input_links.Count > 0)
            {
                string varsout_json = System.Text.Json.JsonSerializer.Serialize(variabes_input_links, typeof(List<SourcesGenInternal.VariableLinkInfo>));
                retdictionary["linkvars_input"] = varsout_json;
            }

            // For each requested byte code name, every channel index from 0 through Index that has
            // a "<name>(<i>)" entry is converted by ValueToByteCodesConvert.MakeByteCode. It
            // expects "type(<i>)" and a numeric "type_size(<i>)" for the same index. Results are
            // gathered separately and merged afterwards, and only keys not yet in _replace_dict
            // are added, so earlier values win.
            foreach (var oneByteCode in askedByteCodes ?? new List<string>())
            {
                Dictionary<string, string> _retdictionary_Addition = new Dictionary<string, string>();

                for (int i = 0; i <= Index; i++)
                {
                    var typeVarstring = oneByteCode + "(" + i.ToString() + ")"; // like bytecode(*)
                    if (_replace_dict.ContainsKey(typeVarstring))
                    {
                        foreach (var kv in ValueToByteCodesConvert.MakeByteCode(_replace_dict,
                                                                                typeVarstring,
                                                                                _replace_dict["type(" + i.ToString() + ")"], 
                                                                                Convert.ToUInt32(_replace_dict["type_size(" + i.ToString() + ")"])))
                            _retdictionary_Addition[kv.Key] = kv.Value;

                    }
                }

                foreach (var kv in _retdictionary_Addition)
                {
                    if (!_replace_dict.ContainsKey(kv.Key)) _replace_dict[kv.Key] = kv.Value;
                }
            }

            return retdictionary;
        }
        #endregion


        // Взять все поля структуры/класса
        internal ReadOnlyDictionary<string, string> GetSectionForChannel(ChannelData?                     parentChannal,
                                                                         Cio_configuration                oneConfiguration,
                                                                         [DisallowNull] ChannelData       ChannelDataIterior,
                                                                         IEnumerable<PropertyDataForOneChannel>? LinksForChannel,
                                                                         TargetLeafAndTemlates            targetComponent,
                                                                         string?                          instanceName,
                                                                         int                              instanceTheNumber,
                                                                         string?                          linkName,
                                                                         ref List<SourcesGenInternal.VariableLinkInfo> VariablesListOfInputs,
                                                                         ref List<SourcesGenInternal.VariableLinkInfo> VariablesListOfOutputs)
        {
            // Completes one channel by filling its gaps from the configuration and the type. Every
            // property is written into _replace_dict as "<prop>(<index>)", or as
            // "sub(<subId>).<prop>(<index>)" for a subchannel. It also records variable links,
            // sets the channel value, checks its range and extracts its sections. A top-level
            // channel then recurses once into its subchannels, passing itself as the parent and
            // the link's SubProperties as their links.
            Dictionary<string, string> retDictionary = new();

            // The link that carries the channel's value is the first property for this channel Id
            // without a bit number. Bit-level links are still recorded as variables further down.
            var linkInfo = LinksForChannel?.FirstOrDefault(x => x?.IdOfChannel == ChannelDataIterior.Id  && x.BitNumber == null);

            // Step 1 - build full channel object
            //----- Link ChannalData with actual type definition -------
            int index_tmp = ChannelDataIterior.Id;
            // The key index is the numeric "index" entry when one exists, as set in passive mode,
            // else the channel Id. iconv_tmp records which case applied, and only in the first
            // case is the index stored on variable links.
            bool iconv_tmp             = _replace_dict.TryGetValue("index", out var index_tmp_s) && int.TryParse(index_tmp_s, out index_tmp);

            if (!iconv_tmp) index_tmp = ChannelDataIterior.Id;


            string? minv_TypeOfChannel = null;
            string? maxv_TypeOfChannel = null;
            string? defv_TypeOfChannel = null;

            // The channel's own type wins over the configuration's. If neither is given, an
            // exception is thrown naming the channel's display name, name or Id.
            var _uot = ChannelDataIterior?.type ?? oneConfiguration.Type ?? throw new SourceGeneratorException(String.Format(Strings.NeedTheTypeOfChannal, ChannelDataIterior?.DisplayName ?? ChannelDataIterior?.Name ?? "id:"+ChannelDataIterior?.Id));
            var type_canal = GetTypeFromInternal(_uot, targetComponent,
                                                       ref defv_TypeOfChannel, 
                                                       ref minv_TypeOfChannel, 
                                                       ref maxv_TypeOfChannel);
            
            // The type's limits and default are turned into JsonElement values by serializing an
            // anonymous object and reading its properties back, so they can fill the channel's
            // JSON fields. Each becomes a JSON string; for example, Min is "-32768" for INT.
            var oq = JsonDocument.Parse(JsonSerializer.Serialize(new
                                                  {
                                                      Min                   = minv_TypeOfChannel,
                                                      Max                   = maxv_TypeOfChannel,
                                                      Def                   = defv_TypeOfChannel,
                                                      DefaultFromProperty   = linkInfo?.DefaultValue
                                                  })).RootElement;

            // A default from the linked property outranks everything else. After it come the
            // channel's own default, the parent channel's default, and finally the type default.
            JsonElement? od = linkInfo?.DefaultValue is not null ? oq.GetProperty("DefaultFromProperty") : null;

            // Every missing field is filled: the size from IEC61131_Info when not given, type and
            // mode from the configuration, and min and max from the type limits. A mode found on
            // neither throws, and subindex is the channel's own, null when it has none.
            var completeChannelData = new ChannelData
                                                  {
                                                      DisplayName = ChannelDataIterior?.DisplayName,
                                                      Name        = ChannelDataIterior?.Name,
                                                      Id          = ChannelDataIterior?.Id ?? -1,
                                                      Description = ChannelDataIterior?.Description,
                                                      type_size      = ChannelDataIterior?.type_size ?? IEC61131_Info.GetIEC61131_Sizeof(type_canal, null).Item2,
                                                      type           = ChannelDataIterior?.type ?? oneConfiguration.Type,
                                                      min            = ChannelDataIterior?.min            ?? ( minv_TypeOfChannel   is not null  ? oq.GetProperty("Min") : null  ),
                                                      max            = ChannelDataIterior?.max            ?? ( maxv_TypeOfChannel   is not null  ? oq.GetProperty("Max") : null  ),
                                                      default_mode   = ChannelDataIterior?.default_mode,
                                                      fix_var_name   = ChannelDataIterior?.fix_var_name,
                                                      subindex       = ChannelDataIterior?.subindex,
                                                      mode           = ChannelDataIterior?.mode ?? oneConfiguration.Mode ?? throw new SourceGeneratorException(Strings.UnknownChannelMode),
                                                      def_var_name   = ChannelDataIterior?.def_var_name,
                                                      defaultValue   = od ?? ChannelDataIterior?.defaultValue ?? parentChannal?.defaultValue ?? oq.GetProperty("Def"),
                                                      interfaces     = ChannelDataIterior?.interfaces,
                                                      sections       = ChannelDataIterior?.sections
                                                  };

            var  __cd = completeChannelData;

            // Make VariablesListOfInputs/ VariablesListOfOutputs  - %parent_path%/.../%lowest_instance_name%/VarName(low_channel_id)
            //    Where   in variables list!

            foreach (var pointOfUpolnyitel in LinksForChannel?.Where(x => (x?.IdOfChannel ?? -1) == ChannelDataIterior?.Id) ?? Array.Empty<PropertyDataForOneChannel>())
            {
                    // Every property linked to this channel, bit-level ones included, becomes a
                    // VariableLinkInfo. It holds the complete channel, the index if known, the
                    // instance and component, the variable name, the bit number and the sync task,
                    // or DefaultTaskName when there is none.
                    var vav = new SourcesGenInternal.VariableLinkInfo
                              {
                                  CioId               = oneConfiguration.Id,
                                  Channel_Data        = __cd,
                                  Index               = iconv_tmp? index_tmp : (int?)null,
                                  InstanceName        = instanceName,
                                  InstanceId          = instanceTheNumber,
                                  IdOfComponent       = targetComponent.Leaf.Component.Id,
                                  VarName             = pointOfUpolnyitel?.Value ?? "",
                                  Bitnumber           = pointOfUpolnyitel?.BitNumber,
                                  FromTaskName        = pointOfUpolnyitel?.SyncTask ?? DefaultTaskName,
                                  ParentID            = parentChannal?.Id
                              };

                // Mode "Q" goes to outputs and "I" to inputs. Any other mode goes to outputs
                // unless the property sets ForcedAsInput to true.
                switch (vav.Channel_Data.mode)
                {
                case "Q":
                        VariablesListOfOutputs.Add(vav);
                        break;
                case "I":
                        VariablesListOfInputs.Add(vav);
                        break;

                default:
                        if (pointOfUpolnyitel?.ForcedAsInput is null || pointOfUpolnyitel?.ForcedAsInput == false)
                            VariablesListOfOutputs.Add(vav);
                        else
                            VariablesListOfInputs.Add(vav);

                        break;
                }
            }

            // Each public property of the completed channel except interfaces and sections becomes
            // a string entry, and a null value becomes "".
            var completeChannelDataDictionary = (completeChannelData ?? throw new SourceGeneratorException(Strings.GotWrongSingleChannal))
                                                 .GetType()
                                                 .GetProperties()
                                                 .Where(x => x.Name != "interfaces" && x.Name != "sections")
                                                 .ToDictionary(x => x.Name, x => x.GetValue(completeChannelData)?.ToString() ?? "");


            // %I% in channel interfaces is replaced by the instance number Visit stored under "I",
            // or by "0" when it is absent.
            if (!_replace_dict.TryGetValue("I", out var currInstanceNum)) currInstanceNum = "0";

            foreach (var Item in completeChannelData.interfaces ?? (new Dictionary<string, string>()).ToDictionary(   x => x.Key,
                                                                                                                       x => x.Value))
            // only right  key is replaced correctly!
            {
                // Interface entries are stored with the channel index appended. Key "addr" at
                // index 2 becomes "addr(2)", or "sub(1).addr(2)" for subchannel 1.
                string var_add   = Item.Key.Replace("%name%", targetComponent?.Leaf.Component.Name ?? Strings.UnspecifiedName).Replace("%I%", currInstanceNum);
                string var_value = Item.Value.Replace("%name%", targetComponent?.Leaf.Component.Name ?? Strings.UnspecifiedName).Replace("%I%", currInstanceNum);

                if (parentChannal is not null)
                    _replace_dict["sub("+(completeChannelData?.Id ?? -1)+")." +var_add + "("+index_tmp.ToString()+")"] = var_value;
                else
                    _replace_dict[var_add + "(" + index_tmp.ToString() + ")"] = var_value;
            }

            // Channel properties follow the same key scheme, so templates can address
            // "type_size(2)" or "sub(1).min(2)".
            foreach (var Item in completeChannelDataDictionary.Keys)
            {
                if (parentChannal is not null)
                    _replace_dict["sub(" + (completeChannelData?.Id ?? -1) + ")." +
                                              Item + "(" + index_tmp.ToString() + ")"]
                                              = completeChannelDataDictionary[Item];
                else
                    _replace_dict[Item + "(" + index_tmp.ToString() + ")"] = completeChannelDataDictionary[Item];
            }

            // Id is published without an index while this channel's sections are resolved, so %Id%
            // and ^Id^ in them give this channel's Id. It is removed again below so it does not
            // reach the next channel.
            _replace_dict["Id"] = completeChannelDataDictionary["Id"];

            // Наименьшие приоритеты и приоритеты для подчиненных каналов
            if (parentChannal is not null)
            {
                // A subchannel gets a value entry only when its link has a value. With no
                // SyncTask, that value is used; with a SyncTask, only the link default or the
                // stored defaultValue is used.
                if (linkInfo?.Value is not null)
                    _replace_dict["sub(" + (completeChannelData?.Id??-1) + ").value(" + index_tmp.ToString() + ")"] = string.IsNullOrEmpty(linkInfo?.SyncTask) ? 
                                                                    (linkInfo?.Value ?? linkInfo?.DefaultValue ?? _replace_dict["defaultValue(" + index_tmp.ToString() + ")"])
                                                                  : (linkInfo?.DefaultValue ?? _replace_dict["defaultValue(" + index_tmp.ToString() + ")"]);

                // For subchannels, the range check uses the raw link value; a null value skips the
                // check.
                CheckRange(instanceName ?? targetComponent?.Leaf?.Component?.Id ?? "unknown",
                           linkInfo?.Value,
                           completeChannelData?.min,
                           completeChannelData?.max);

                // When the subchannel still has no non-empty value, its stored defaultValue is
                // copied in if one exists.
                if (!(_replace_dict.ContainsKey("sub("+(completeChannelData?.Id ?? -1)+").value(" +index_tmp.ToString()+")")
                    && !string.IsNullOrEmpty(_replace_dict["sub("+(completeChannelData?.Id ?? -1)+").value(" +index_tmp.ToString()+")"])))
                {
                    if (_replace_dict.ContainsKey("sub("+(completeChannelData?.Id ?? -1)+").defaultValue(" +index_tmp.ToString()+")"))
                        _replace_dict["sub("+(completeChannelData?.Id ?? -1)+").value(" + index_tmp.ToString() + ")"] = _replace_dict["sub("+(completeChannelData?.Id ?? - 1)+").defaultValue(" + index_tmp.ToString() + ")"];
                }

            }
            else
            {
                // A top-level channel always gets "value(<index>)". With no SyncTask on the link,
                // the link value is used, then the link default, then the stored defaultValue.
                // With a SyncTask, the value is skipped and only the defaults count. Without a
                // link, the stored defaultValue is used.
                _replace_dict["value(" + index_tmp.ToString() + ")"] = string.IsNullOrEmpty(linkInfo?.SyncTask) ?
                                                                    (linkInfo?.Value ?? linkInfo?.DefaultValue
                                                                    ?? _replace_dict["defaultValue(" + index_tmp.ToString() + ")"])
                                                                : (linkInfo?.DefaultValue ?? _replace_dict["defaultValue(" + index_tmp.ToString() + ")"]);

                // The resolved value must lie within the channel's min and max where both are
                // numeric. Otherwise generation stops with an error naming the instance, or the
                // component Id when there is no instance name.
                CheckRange(instanceName ?? targetComponent?.Leaf?.Component?.Id ?? "unknown",
                           _replace_dict["value(" + index_tmp.ToString() + ")"],
                           completeChannelData?.min,
                           completeChannelData?.max);


                // Only top-level channels extract sections. They are taken from the TEMPLATE files
                // after placeholder resolution, which at this point sees this channel's keys and
                // Id, and stored as "cio(<cio>).ch(<index>).<key>".
                foreach (var k in ChannelDataIterior?.sections ?? (new Dictionary<string, string>()).AsReadOnly())
                {
                    var resOneSectionOfOne = ExtractTextForTag(ReplaceTemplate2Value(ConcatFromStringArray(from t in targetComponent?.FilesContent
                                                                                                             where t?.TypeOfSource == SourceGenFileEnum.TEMPLATE
                                                                                                             select t.Content)),
                                                                                                             k.Value
                                                                           , out bool IsExtractText);

                    if (IsExtractText)
                        retDictionary["cio(" + oneConfiguration.Id.ToString() + ")." + "ch(" 
                                     + index_tmp.ToString() + ")."+ k.Key] = resOneSectionOfOne;
                }
            }

            _replace_dict.Remove("Id");

            // Subchannals if parent - because parent indexes are set
            if (parentChannal is null)
                foreach (var chCIOsub in ChannelDataIterior?.subchannels ?? Array.Empty<ChannelData>())
                foreach (var SubDictonary in GetSectionForChannel(
                                                                    completeChannelData,
                                                                    oneConfiguration,
                                                                    chCIOsub,
                                                                    linkInfo?.SubProperties,
                                                                    targetComponent ?? throw new SourceGeneratorException(Strings.Unknown_ID_ofComponent),
                                                                    instanceName,
                                                                    instanceTheNumber,
                                                                    linkName,
                                                                    ref VariablesListOfInputs,
                                                                    ref VariablesListOfOutputs))
                {
                    // Subchannel results are merged into the parent's, and a duplicate key keeps
                    // the later value. Subchannels run after the parent, so the parent's keys are
                    // already in _replace_dict when theirs are written.
                    retDictionary[SubDictonary.Key] = SubDictonary.Value;
                }

            return retDictionary.AsReadOnly();
        }

        /// <summary>
        /// Throws when a numeric value falls below Min or above Max. A value, Min or Max that does
        /// not parse as a double under the current culture is ignored, so strings and empty values
        /// pass.
        /// </summary>
        private static void CheckRange(string InstanceNameOrComponentType, string? Value, JsonElement? Min, JsonElement? Max)
        {
            if (!double.TryParse(Value, out var vall2)) return;

            if (double.TryParse(Min?.ToString(), out var min) )
            if (vall2 < min)
                throw new SourceGeneratorException(string.Format(Strings.WrongRangeOfValue, vall2, "<Min:", min, InstanceNameOrComponentType));

            if (double.TryParse(Max?.ToString(), out var max))
            if (vall2 > max)            
                throw new SourceGeneratorException(string.Format(Strings.WrongRangeOfValue, vall2, ">Max:", max, InstanceNameOrComponentType));
        }

        /// <summary>
        /// Returns the Id of the last channel listed across all IO configurations of the component;
        /// for channels 0, 1 and 2 it gives 2. A null entry adds one to the running value, an
        /// unknown component Id throws, and a component without channels gives 0.
        /// </summary>
        public int GetUpperChannelIndex(string id) 
        {
            var configs = GetTargetComponentByID(id) ?? throw new SourceGeneratorException(Strings.Unknown_ID_ofComponent);

            int retVal = 0;

            foreach (var Dictionary in configs.Leaf.Component.IOConfiguration ?? Array.Empty<Cio_configuration>())
                foreach (var chhhanal in Dictionary.ChannelData ?? Array.Empty<ChannelData>())
                {
                    if (chhhanal is not null)
                    {
                        retVal = chhhanal?.Id ?? retVal;
                    }
                    else
                        retVal++;
                }

            return retVal;
        }

        #endregion

        #region Visitor

        /// <summary>
        /// The current culture's decimal separator, fixed at construction.
        /// </summary>
        private string CurrentLocaleDecimalSeparator { get; init; }

        /// <summary>
        /// Entry point for one project node. _replace_dict is rebuilt on every call, so values from
        /// the previous node survive only through previousSectionsList and GlobalEnvironment. The
        /// result maps keys such as "name", "instance" and "Id", plus channel sections, component
        /// sections and generated file paths, to their texts.
        /// </summary>
        public virtual
            Dictionary<string, string> Visit(ProjectNodeInternal nod, bool isPassive, bool HasSubsPassive, List<Dictionary<string, string>> previousSectionsList, ref int CurrentChannelsInSlave, ref int Index, IReadOnlyDictionary<string,string> GlobalEnvironment)
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();

            // Every key seen in the earlier section dictionaries becomes a flag "section(<key>)" =
            // "1"; for example, "init" appearing in two lists gives a single "section(init)".
            // Grouping removes the duplicates that ToDictionary would otherwise reject.
            _replace_dict = (from keyvalue in (from x in previousSectionsList from keyvalue in x select keyvalue) 
                             group keyvalue by keyvalue.Key into x select new KeyValuePair<string, string>("section(" + x.Key + ")", "1")).ToDictionary(x => x.Key, x => x.Value);

            // Global environment values overwrite flags with the same key.
            foreach (var Item in GlobalEnvironment)                 
                _replace_dict[Item.Key] = Item.Value;

            var comp = (GetTargetComponentByID(nod.Id) ?? throw new SourceGeneratorException(Strings.Unknown_ID_ofComponent));
            var _template = Target ?? throw new WrongTargetException();

            // name
            foreach (var variable in comp?.Leaf.Component.Interfaces ?? (new string[]{}).ToDictionary(x => x, x => x))
            {
                // Component interface names with %name% and %I% substituted are added before the
                // global templates are resolved, so those templates can use them.
                cancel.ThrowIfCancellationRequested();
                string var_add = variable.Key.Replace("%name%", (comp ?? throw new SourceGeneratorException(Strings.UnspecifiedName)).Leaf.Component.Name);
                string var_value = variable.Value.Replace("%name%", (comp ?? throw new SourceGeneratorException(Strings.UnspecifiedName)).Leaf.Component.Name);

                var_add = var_add.Replace("%I%", nod.InstanceNumber.ToString());
                var_value = var_value.Replace("%I%", nod.InstanceNumber.ToString());

                _replace_dict[var_add] = var_value;
            }

            Dictionary<string, string> template_dict        = new Dictionary<string, string>();

            retVal["name"] = _replace_dict["name"] = (comp ?? throw new SourceGeneratorException(Strings.Unknown_ID_ofComponent)).Leaf.Component.Name;
            _replace_dict["I"] = retVal["instance"] = nod.InstanceNumber.ToString();
            string currentInstance = "Not instanced of Id:" + (comp?.Leaf?.Component.Id ?? throw new SourceGeneratorException(Strings.Unknown_ID_ofComponent));

            if (nod is ProjectNodeInternalInstanced)
            {
                _replace_dict["instance_name"] = (nod as ProjectNodeInternalInstanced)?.InstanceName ?? "";
                currentInstance = retVal["instance_name"] = (nod as ProjectNodeInternalInstanced)?.InstanceName ?? "";
            }

            // make constants zero - for code
            foreach (string val in comp?.Leaf?.Component?.Sections?.Keys ?? Enumerable.Empty<string>())
                _replace_dict["section(" + val + ")"] = "1";

            // Each section key of the component itself has just been flagged as present, so
            // templates can test section(<key>) for this component as well as for earlier ones.
            retVal["Id"] = comp?.Leaf.Component.Id ?? throw new SourceGeneratorException(Strings.Unknown_ID_ofComponent);

            // Parent
            if (nod.Parent is ProjectNodeInternalInstanced)
            {
                // parent is added only when the parent is instanced, and holds its instance name.
                retVal.Add("parent", (nod.Parent as ProjectNodeInternalInstanced)?.InstanceName ?? "");
                _replace_dict["parent"] = retVal["parent"];
            }

            // global section

            var globSections = _template.SourceCodeTemplates ?? new Dictionary<string, string>().AsReadOnly();

            // Each global template of the target has its defines extracted, which may add them to
            // _replace_dict, and is then resolved. The results serve ApplyForAllSections as named
            // sources.
            foreach (var onesection in globSections.Keys)
            {
                cancel.ThrowIfCancellationRequested();
                template_dict[onesection] = ReplaceTemplate2Value(
                                                                   ExtractDefines(globSections[onesection]
                                                                   , ref _replace_dict));
            }

            // CODE for ByteCode special parameters (like %bytecode(1)%
            List<string>? byteCodes = null;

            // For standard, task and instanceless nodes, byte code names are collected from tags
            // in the component's files; for example, "%bytecode(*).crc(" gives "crc".
            // TakeChannalsDictionaries then converts every "crc(<i>)" entry it finds.
            if (nod is ProjectNodeInternalStandard || nod is ProjectNodeInternalTask || nod is ProjectNodeInternalStandartInstanceless)
            {
                var fc = comp?.FilesContent;

                foreach (var oneCodeFromTarget in fc ?? System.Linq.Enumerable.Empty<ComponentSourceContent>())
                {
                    var rre = ByteCodeRegex().Match(oneCodeFromTarget.Content);
                    if (rre.Success) 
                    {
                        do
                        {
                            byteCodes ??= new();
                            byteCodes.Add(oneCodeFromTarget.Content[(rre.Index + rre.Length)..(oneCodeFromTarget.Content.IndexOf('(', rre.Index + rre.Length))]);
                            rre = rre.NextMatch();
                        } while (rre.Success);
                    };
                }

                // CODE for ByteCode special parameters (like %bytecode(1)% for attributes
                foreach (var onesection_code in globSections.Keys)
                {
                    bool found = false;

                    foreach (var cv in comp?.Leaf.Component.Sections?.Values ?? Array.Empty<string>())
                    {
                        found |= ((cv?.Contains(onesection_code) ?? false));
                        if (found) break;
                    }

                    // When found is set, the global section text is scanned for byte code tags in
                    // the same way.
                    if (found)
                    {
                        var rre = ByteCodeRegex().Match(globSections[onesection_code]);

                        if (rre.Success) 
                        {
                            do
                            {
                                byteCodes ??= new();
                                byteCodes.Add(globSections[onesection_code][(rre.Index + rre.Length)..(globSections[onesection_code].IndexOf('(', rre.Index + rre.Length))]);
                                rre = rre.NextMatch();
                            } while (rre.Success);
                        };
                    }
                }

            }

            // Channel data is merged with Add, so a channel key equal to one already in the result
            // throws. Outside passive mode, Index is set back to 0 once at least one entry is
            // returned, so the caller's counter restarts for the next node.
            foreach (var ConcreteChannalDictionaryfrompart1 in TakeChannalsDictionaries(nod, comp ?? throw new SourceGeneratorException(Strings.Unknown_ID_ofComponent),
                                                                                                        byteCodes, isPassive, ref CurrentChannelsInSlave,
                                                                                                        ref Index))
            {
                cancel.ThrowIfCancellationRequested();

                //  IsPassive
                if (!isPassive) Index = 0;

                retVal.Add(ConcreteChannalDictionaryfrompart1.Key, ConcreteChannalDictionaryfrompart1.Value);
            }

            // Interface entries are written to the result only after the channels have filled
            // _replace_dict, so their placeholders can use channel keys. instance_name is skipped,
            // so the value set above for instanced nodes stays.
            foreach (var variable in comp?.Leaf.Component.Interfaces ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                cancel.ThrowIfCancellationRequested();

                if (variable.Key != "instance_name")
                {
                    // order is important!
                    retVal[ReplaceTemplate2Value(variable.Key)] = ReplaceTemplate2Value(variable.Value);
                }
            }

            // cur_ch_count exposes the value left by TakeChannalsDictionaries, which is the last
            // channel Id plus one.
            _replace_dict["cur_ch_count"] = CurrentChannelsInSlave.ToString();

            if (Environment.TryGetValue("debug",out var Val))
                if (Val == "1")
                {
                    Logger?.Log("Cur channals in slave:"+CurrentChannelsInSlave.ToString());
                }

            // dest_path must already be in _replace_dict, because it prefixes every path_to_file
            // value built below.
            if (!_replace_dict.TryGetValue("dest_path", out var fff)) throw new SourceGeneratorException("not found key dest_path");

            if (nod is ProjectNodeInternalInstanced)
            {
                // For an instanced node, the path entries are built as
                // "%path_to_file[<dest>/<dir>]%" with forward slashes, and the tag itself is left
                // for later processing.
                var fnts = GetNameFileForStCode(nod as ProjectNodeInternalInstanced);

                // for 61131 ST Code must set file name!
                if (nod is ProjectNodeInternalProgramm)
                {
                    // A program's own file name is published with forward slashes. Its directory
                    // comes from GetNameFileForStCode with an empty file name, which builds
                    // "code/components/<parents>/<instance>"; cutting after the last separator
                    // keeps "code/components/<parents>/".
                    _replace_dict["filename"] = ((nod as ProjectNodeInternalPOU)?.FileName ?? "").Replace(System.IO.Path.DirectorySeparatorChar, '/');

                    var fs = GetNameFileForStCode(nod as ProjectNodeInternalInstanced, "");
                    fs = fs.Substring(0, fs.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);

                    _replace_dict["path_to_file"] =  "%path_to_file["+(fff + "/" + fs).Replace(System.IO.Path.DirectorySeparatorChar, '/')+"]%";
                }
                else
                {
                    // Other nodes have their path cut to its directory. With
                    // "code/components/a/b", path_to_file holds "<dest>/code/components/a/", and
                    // the level above, "<dest>/code/components/", goes to both path_to_upperfile
                    // and upper_dir.
                    if (fnts.LastIndexOf(System.IO.Path.DirectorySeparatorChar) != -1)
                        fnts = fnts.Substring(0, fnts.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);

                    _replace_dict["path_to_file"] ="%path_to_file[" + ( fff + "/" + fnts).Replace(System.IO.Path.DirectorySeparatorChar, '/')+"]%";

                    if (fnts.LastIndexOf(System.IO.Path.DirectorySeparatorChar) != -1)
                    {
                        string reverse_dir = fnts.Substring(0, fnts.LastIndexOf(System.IO.Path.DirectorySeparatorChar));

                        if (reverse_dir.LastIndexOf(System.IO.Path.DirectorySeparatorChar) != -1)
                            reverse_dir = reverse_dir.Substring(0, reverse_dir.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + System.IO.Path.DirectorySeparatorChar;

                        _replace_dict["path_to_upperfile"] = "%path_to_file[" + ( fff + "/" + reverse_dir).Replace(System.IO.Path.DirectorySeparatorChar, '/')+"]%";

                        _replace_dict["upper_dir"]         = "%path_to_file[" + ( fff + "/" + reverse_dir).Replace(System.IO.Path.DirectorySeparatorChar, '/')+"]%";
                    }
                    else
                    { 
                     // A path without a separator gives path_to_upperfile from the path alone and
                     // upper_dir from dest_path alone.
                     _replace_dict["path_to_upperfile"] = "%path_to_file[" + ( fnts).Replace(System.IO.Path.DirectorySeparatorChar, '/')+"]%";
                     _replace_dict["upper_dir"]         = "%path_to_file[" + ( fff ?? "").Replace(System.IO.Path.DirectorySeparatorChar, '/')+"]%";
                    }
                }

                // The task name is also kept in _current_task.
                retVal["task_name"] = _replace_dict["task_name"] = _current_task = GetTaskName(nod as ProjectNodeInternalInstanced);
            }

            // FileSource var replaces
            if (nod is ProjectNodeInternalFileSource fs_rep)
            { // "Program_name";
                // File sources and programs publish their instance name as programm_name, with a
                // fixed fallback when it is null.
                _replace_dict["programm_name"] = fs_rep?.InstanceName ?? "UNKNOWN_FileSource";
            }

            // Progamm var replaces
            if (nod is ProjectNodeInternalProgramm tip_rep)
            {
                _replace_dict["programm_name"] = tip_rep?.InstanceName ?? "UNKNOWN_PLC_PRG";
            }

            // Component sections are resolved only after all keys above are set, and every result
            // entry then has its align tags applied.
            ApplyForAllSections(comp, template_dict, ref retVal);

            // apply align
            foreach (var CodeKey in retVal)
            {
                retVal[CodeKey.Key] = ReplaceAlign(CodeKey.Value, cancel);
            }

            // If Programm writes standard additional header
            // .st file of Programm
            if (nod is ProjectNodeInternalProgramm)
            {
                var fc = comp?.FilesContent;

                foreach(var codeSource in (fc ?? System.Linq.Enumerable.Empty<ComponentSourceContent>())
                                            .Where(t => t.TypeOfSource == SourceGenFileEnum.ST_SOURCE))
                {
                
                    // _replace_dict_tmp is the same dictionary object, not a copy. Passing it by
                    // reference means entries that ApplyIfANYThisLevel adds are visible in
                    // _replace_dict, unless it assigns a new dictionary to the reference.
                    var _replace_dict_tmp = _replace_dict;
                    // A program gets only .st sources, each named by GetNameFileForStCode from the
                    // file's FilenameForInstance plus ".st"; a missing FilenameForInstance throws.
                    // Each text goes through placeholders, then conditional blocks, then stop,
                    // error and warning directives.
                    var FileContentName2 = GetNameFileForStCode(nod as ProjectNodeInternalInstanced, codeSource?.FilenameForInstance ??
                                                  throw new SourceGeneratorException(Strings.WrongFileAtTarget)) + ".st";

                    retVal[FileContentName2] = StopOrErrorOrWarningParser.ApplyStopOrErrorOrWarning(FileContentName2,
                                                IfDefEqEtc.ApplyIfANYThisLevel(ReplaceTemplate2Value(codeSource?.Content ?? ""), ref _replace_dict_tmp, CurrentLocaleDecimalSeparator, Logger, cancel),
                                                currentInstance,
                                                Logger, cancel);

                    cancel.ThrowIfCancellationRequested();
                }
            }
            else
            if (nod is ProjectNodeInternalStandard || nod is ProjectNodeInternalTask)
            {
                // Standard and task nodes get both headers and sources; instanceless standard
                // nodes get no ST files here.
                var fc = comp?.FilesContent;

                // .sth file of FB
                foreach (var codeSource in (fc ?? System.Linq.Enumerable.Empty<ComponentSourceContent>())
                                            .Where(t => t.TypeOfSource == SourceGenFileEnum.ST_HEADER))
                {                
                    var _replace_dict_tmp = _replace_dict;

                    var FileContentName2 = GetNameFileForStCode(nod as ProjectNodeInternalInstanced, codeSource?.FilenameForInstance ?? 
                                                throw new SourceGeneratorException(Strings.WrongFileAtTarget));
                    
                    // ".sth" is appended only when the name does not already contain it anywhere.
                    if (!FileContentName2.Contains(".sth")) FileContentName2 += ".sth";
                    
                    var no_stop_err_warn = StopOrErrorOrWarningParser.ApplyStopOrErrorOrWarning(FileContentName2,
                                                        IfDefEqEtc.ApplyIfANYThisLevel(ReplaceTemplate2Value(codeSource?.Content ?? ""), ref _replace_dict_tmp, CurrentLocaleDecimalSeparator, Logger, cancel),
                                                        currentInstance,
                                                        Logger, cancel);

                    // A final placeholder pass runs after the conditionals, with _replace_dict_tmp
                    // also serving as the fallback dictionary.
                    retVal[FileContentName2] = ReplaceTemplate2Value(no_stop_err_warn, _replace_dict_tmp);

                    cancel.ThrowIfCancellationRequested();
                                        
                }


                foreach (var codeSource in (fc ?? System.Linq.Enumerable.Empty<ComponentSourceContent>())
                                            .Where(t => t.TypeOfSource == SourceGenFileEnum.ST_SOURCE))
                {
                    var _replace_dict_tmp = _replace_dict;

                    var FileContentName3 = GetNameFileForStCode(nod as ProjectNodeInternalInstanced, codeSource?.FilenameForInstance ??
                                                  throw new SourceGeneratorException(Strings.WrongFileAtTarget)) + ".st";
                
                    var no_stop_err_warn = StopOrErrorOrWarningParser.ApplyStopOrErrorOrWarning(FileContentName3,
                                                    IfDefEqEtc.ApplyIfANYThisLevel(ReplaceTemplate2Value(codeSource?.Content ?? ""), ref _replace_dict_tmp, CurrentLocaleDecimalSeparator, Logger, cancel),
                                                    currentInstance,
                                                    Logger, cancel); ;

                    retVal[FileContentName3] = ReplaceTemplate2Value(no_stop_err_warn, _replace_dict_tmp);

                    cancel.ThrowIfCancellationRequested();
                }
            }

            // With environment "debug" set to "1", each visited node is logged with its Id and
            // instance name.
            if (Environment.TryGetValue("debug",out var _Val))
                if ((_Val??"")=="1")
                    Logger?.Log("Visit:" + nod.Id+ " Inst("+((nod as ProjectNodeInternalInstanced)?.InstanceName)+")");

            return retVal;
        }

        /// <summary>
        /// Copies the component's sections into actual_sections. Each section value is
        /// "&lt;source&gt;|&lt;tag&gt;" or just "&lt;tag&gt;", which means
        /// "%Template%|&lt;tag&gt;". The source names a global template resolved in Visit, while
        /// %Template% means the component's own TEMPLATE files. A section named "origin.&lt;x&gt;"
        /// keeps the raw text; other sections are resolved and, when taken from a global template,
        /// their raw text is also kept under "origin.&lt;name&gt;". A component without sections is
        /// logged and throws.
        /// </summary>
        private void ApplyForAllSections(TargetLeafAndTemlates? component, Dictionary<string, string> CurrentCodeSections, ref Dictionary<string, string> actual_sections)
        {
            var _component = component ?? throw new ArgumentNullException(nameof(component));
            var _CurrentCodeSections = CurrentCodeSections ?? throw new ArgumentNullException(nameof(CurrentCodeSections));

            if (_component.Leaf.Component.Sections is not null)
            {
                foreach (var CurSection in _component.Leaf.Component.Sections.Keys)
                {
                    cancel.ThrowIfCancellationRequested();
                    // The instance_name lookup throws if Visit did not set it, and Visit sets it
                    // only for instanced nodes.
                    if (CurSection == "instance_name")
                    {
                        actual_sections[CurSection] = _replace_dict["instance_name"];
                        continue;
                    }

                    // The section value itself is resolved first, so both its source and its tag
                    // may contain placeholders.
                    var splitCurSection = ReplaceTemplate2Value(_component.Leaf.Component.Sections[CurSection] ?? "");

                    if (!splitCurSection.Contains('|')) splitCurSection = "%Template%" +"|" + splitCurSection;

                    string[] BySourceAndTagSection = splitCurSection.Split('|');

                    // A value with more than one '|' is logged and skipped.
                    if (BySourceAndTagSection.Length != 2)
                    {
                        Logger?.Log(String.Format(Strings.UnknownSectionAtCode, _component.Leaf.Component.Id, CurSection, _component.Leaf.Component.Sections[CurSection]));
                        continue;
                    }

                    // 1) Take Section from up tree description
                    if (_CurrentCodeSections.TryGetValue(BySourceAndTagSection[0], out var vvs))
                    {
                        // Text from a global template source is used as it was resolved in Visit.
                        // A tag missing there leaves the section unset.
                        if (CurSection.StartsWith("origin."))
                        {
                            var sectioncode = ExtractTextForTag(vvs, BySourceAndTagSection[1], out bool IsSectionExists);

                            if (IsSectionExists)
                                actual_sections[CurSection] = sectioncode;

                        }
                        else
                        {
                            var sectioncode = ExtractTextForTag(vvs, BySourceAndTagSection[1], out bool IsSectionExists);

                            if (IsSectionExists)
                            {
                                actual_sections[CurSection] = ReplaceTemplate2Value(sectioncode ?? "");
                                actual_sections["origin."+CurSection] = sectioncode ?? "";
                            }
                        }
                    }                    
                    else
                    if (BySourceAndTagSection[0] == "%Template%")
                    {
                        // A section already in the result gets the template text appended after a
                        // comma, resolved unless it is an origin section.
                        if (actual_sections.ContainsKey(CurSection))
                        {
                            // append
                            var add_this_section = ExtractTextForTag(ConcatFromStringArray(_component.FilesContent?
                                                                                            .Where( x => x?.TypeOfSource == SourceGenFileEnum.TEMPLATE)
                                                                                            .Select(x=>x.Content)), 
                                                                                        BySourceAndTagSection[1], 
                                                                                        out bool IsExtractText);

                            if (IsExtractText)
                                if (CurSection.StartsWith("origin."))
                                    actual_sections[CurSection] =  actual_sections[CurSection] + "," + add_this_section;
                                else
                                {
                                    actual_sections[CurSection] = actual_sections[CurSection] + "," + ReplaceTemplate2Value(add_this_section ?? "");
                                }

                        }
                        else if (CurSection.EndsWith('$'))
                        {
                            //let's get ALL sections
                            int zlevel = 0;
                            // A section name ending in '$' collects the numbered tags <tag>0,
                            // <tag>1 and so on under "<name>0", "<name>1" and so on. Collection
                            // stops at the first tag that is missing or empty, or after 10000; for
                            // example, tags "v0" and "v1" with section "list$" give "list$0" and
                            // "list$1".
                            while (true)
                            {
                                cancel.ThrowIfCancellationRequested();
                                var sectioncode = ExtractTextForTag(ConcatFromStringArray(_component.FilesContent?
                                                                                            .Where( x => x?.TypeOfSource == SourceGenFileEnum.TEMPLATE)
                                                                                            .Select(y => y.Content)) ?? "", 
                                                                    BySourceAndTagSection[1] + zlevel.ToString(),
                                                                    out bool IsExtractText);

                                if (sectioncode == "" || zlevel > 10000) break;

                                if (IsExtractText)
                                    if (CurSection.StartsWith("origin."))
                                        actual_sections[CurSection + zlevel.ToString()] = sectioncode;
                                    else
                                    {
                                        actual_sections["origin." + CurSection + zlevel.ToString()] = sectioncode;

                                        actual_sections[CurSection + zlevel.ToString()] =  ReplaceTemplate2Value(sectioncode ?? "");
                                    }

                                zlevel++;
                            }

                        }
                        else
                        {
                            // Otherwise the single tag is extracted and stored, resolved unless
                            // the section is an origin section.
                            var sectioncode = ExtractTextForTag(ConcatFromStringArray(_component.FilesContent?
                                                                                        .Where(x => x?.TypeOfSource == SourceGenFileEnum.TEMPLATE)
                                                                                        .Select(x => x.Content)) ?? "", 
                                                                BySourceAndTagSection[1], 
                                                                out bool IsExtractText);

                            if (IsExtractText) 
                                if (CurSection.StartsWith("origin."))
                                {
                                    actual_sections[CurSection] = sectioncode;
                                }
                                else
                                {
                                    actual_sections[CurSection] =  ReplaceTemplate2Value(sectioncode ?? "");
                                }
                        }
                    }
                }
            }
            else
            {
                // An empty section list is logged with the component Id before the exception.
                Logger?.Log(String.Format(Strings.SectionsMustBeFilled, _component.Leaf.Component.Id));
                throw new WrongTargetException(Strings.ComponentSectionsAreEmpty);
            }
        }

        // Возвращаемое имя начинается с "code/components/" + FileName + (FileName может учитывать дополнительный путь) + instancename без точки.
        // Пример: файл a.tty содержит <object id="1.1.1" name="SourceGenerator1" icon="d23g0000.ico" >
        // Тогда для файла a.tty вернется code/components/SourceGenerator1
        private string GetNameFileForStCode(ProjectNodeInternalInstanced? NodeOfProject, string? fileNameForComponent = null) 
        {
            // A null node gives an empty string. Programs asked without a file name, and file
            // sources, return their own FileName. Otherwise a file name such as "sub" + separator
            // + "pou.st" gives the leaf name "pou", and without a file name the instance_name
            // entry is used. Each instanced ancestor's instance name is prefixed, and placeholders
            // and align tags are resolved, giving code/components/<ancestors>/<leaf>.
            if (NodeOfProject is null) return string.Empty;

            var nod = NodeOfProject ?? throw new SourceGeneratorException(Strings.UnknowTypeOfProjectNode);

            var targetRef = Target?.TargetTree;

            if (targetRef is null) throw new NullReferenceException(nameof(Target));

            var component = TargetServices.GetById(targetRef, nod.Id) ?? throw new SourceGeneratorException(Strings.Unknown_ID_ofComponent);

            if (nod is ProjectNodeInternalProgramm &&  fileNameForComponent is null)
            {
                var IdeTip = nod as ProjectNodeInternalProgramm;
                return IdeTip?.FileName ?? "";
            }

            if (nod is ProjectNodeInternalFileSource)
            {
                var IdeStub = nod as ProjectNodeInternalFileSource;
                return IdeStub?.FileName ?? "";
            }

            string instanceName = _replace_dict["instance_name"];

            // A file name containing %upper_dir% is treated as a complete path and only has its
            // placeholders resolved.
            if (fileNameForComponent?.Contains("%upper_dir%") == true)
            {
                return ReplaceTemplate2Value(fileNameForComponent??"");
            }

            string strFineName = !string.IsNullOrEmpty(fileNameForComponent) ? fileNameForComponent : System.IO.Path.DirectorySeparatorChar + " .";

            instanceName = !string.IsNullOrEmpty(fileNameForComponent) ? strFineName[(strFineName.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1)..strFineName.LastIndexOf('.')] : instanceName;

            for (var pp = nod.Parent as ProjectNodeInternalInstanced; pp is not null; pp = pp.Parent as ProjectNodeInternalInstanced)
            {
                cancel.ThrowIfCancellationRequested();
                // Every ancestor must be known in the target tree, otherwise an exception is
                // thrown.
                if ((TargetServices.GetById(targetRef, pp.Id) ?? throw new SourceGeneratorException(Strings.Unknown_ID_ofComponent)) == null) break;
                instanceName = (pp?.InstanceName ?? "") + System.IO.Path.DirectorySeparatorChar + instanceName;
            }

            instanceName = ReplaceTemplate2Value(instanceName);
            instanceName = ReplaceAlign(instanceName);

            return "code" + System.IO.Path.DirectorySeparatorChar + "components" + System.IO.Path.DirectorySeparatorChar + instanceName;
        }

        private ISourceGenLogger? _logger;
        private TargetTemplate? _target;
        /// <summary>
        /// Checked for "debug" = "1" to turn on extra logging.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> Environment;
        private readonly IEnumerable<ProjectNodeInternal> ProjectLeafs;
        /// <summary>
        /// Checked throughout the long loops so that generation can be cancelled.
        /// </summary>
        private readonly CancellationToken cancel;

        /// <summary>
        /// Task name of the last instanced node visited.
        /// </summary>
        public string? _current_task;
        /// <summary>
        /// Working placeholder table shared by all methods. It is replaced at the start of every
        /// Visit and then filled by interface, define, channel and byte code steps in that order.
        /// </summary>
        public Dictionary<string,string>? _replace_dict;
        /// <summary>
        /// Programs grouped by a string key, as passed to the constructor.
        /// </summary>
        public IReadOnlyDictionary<string, IEnumerable<ProjectNodeInternalProgramm>> KnownPrograms;
        #endregion
    }
}
