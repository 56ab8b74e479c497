/*
 * Resolves conditional blocks in template text, marked by {#ifdef NAME#}, {#ifndef NAME#} or
 * {#ifeq|ifneq|ifge|ifgr A,B#} and closed by {#endif#} with an optional {#else#}.
 * GetNextIfElseEndIf finds the next tag, and SuperFindOfEndIf pairs tags with a stack to locate
 * the first outermost block. TagToCondition then tests that block's tag against the dict of
 * defined values, and ApplyIfANYThisLevel replaces the block with the chosen branch.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SourceGenerator.PublicComponents;
using System.Threading;
using System;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Domain.Logger;
using SourceGenerator.Properties;

namespace SourceGenerator.Domain.SourcesGen
{
    public static partial class IfDefEqEtc
    {
        /// <summary>
        /// Matches one whole tag with no spaces except the one after the keyword. def and ndef take
        /// a single name, while eq, neq, ge and gr take two operands split by a comma, each
        /// optionally wrapped in % and allowed to contain hyphens.
        /// </summary>
        [GeneratedRegex(@"\{\#if(((def|ndef)\ [\w_\.\(\)\^]+)|((eq|neq|ge|gr)\ (\%)?([\w\-_\.\(\)\^]+))(\%)?,(\%)?([\w\-_\.\(\)\^]+))(\%)?\#\}")]
        private static partial Regex AnyIfExpression();

        /// <summary>
        /// Returns true when the tag's condition holds against dict; an operand wrapped in % signs
        /// is looked up by name, and a missing name makes every comparison false.
        /// </summary>
        private static bool TagToCondition(string FullTagSource, Dictionary<string, string> dict, string decimalSeparator)
        {
            // check only ifdef ifndef
            if (FullTagSource.StartsWith("{#ifndef") || FullTagSource.StartsWith("{#ifdef"))
            {
                // The offsets 9 and 8 are the lengths of '{#ifndef ' and '{#ifdef ', so '{#ifdef
                // DEBUG#}' yields 'DEBUG', which is tested only for presence as a key.
                string tag_id = FullTagSource.StartsWith("{#ifndef") ?
                    FullTagSource.Substring(9, FullTagSource.IndexOf("#}") - 9)
                    :
                    FullTagSource.Substring(8, FullTagSource.IndexOf("#}") - 8);

                return (FullTagSource.StartsWith("{#ifdef") && dict.ContainsKey(tag_id)) ||
                        (FullTagSource.StartsWith("{#ifndef") && !dict.ContainsKey(tag_id));
            }
            // check all if*
            string source_txt = FullTagSource;
            // The left operand runs from after the first space to the first comma, and the right
            // one from after that comma to '#}'; for example, '{#ifge %LEVEL%,2.5#}' gives
            // '%LEVEL%' and '2.5'.
            int firstWordIndex = FullTagSource.IndexOf(' ') + 1;
            string leftOperandSrc = source_txt.Substring(firstWordIndex, FullTagSource.IndexOf(',') - firstWordIndex);
            source_txt = FullTagSource;
            firstWordIndex = FullTagSource.IndexOf(',') + 1;
            string rightOperandSrc = source_txt.Substring(firstWordIndex, FullTagSource.IndexOf("#}") - firstWordIndex);

            if (leftOperandSrc.StartsWith('%') && leftOperandSrc.EndsWith('%'))
            {
                leftOperandSrc = leftOperandSrc.Replace("%", "");
                if (dict.TryGetValue(leftOperandSrc, out var new_val))
                    leftOperandSrc = new_val;
                else return false;
            }
            if (rightOperandSrc.StartsWith('%') && rightOperandSrc.EndsWith('%'))
            {
                rightOperandSrc = rightOperandSrc.Replace("%", "");
                if (dict.TryGetValue(rightOperandSrc, out var new_val))
                    rightOperandSrc = new_val;
                else return false;
            }
            // Equality is an exact, case-sensitive string comparison made before any numeric step,
            // so '1.0' and '1' count as not equal.
            if (FullTagSource.StartsWith("{#ifeq") && leftOperandSrc == rightOperandSrc)
            {
                return true;
            }
            if (FullTagSource.StartsWith("{#ifneq") && leftOperandSrc != rightOperandSrc)
            {
                return true;
            }
            // Dots become decimalSeparator so that double.TryParse, which reads the current
            // culture, accepts them; with LEVEL mapped to '3', the example above compares 3 >= 2.5
            // and returns true.
            leftOperandSrc = leftOperandSrc.Replace(".", decimalSeparator);
            rightOperandSrc = rightOperandSrc.Replace(".", decimalSeparator);

            if (double.TryParse(leftOperandSrc, out double value1) &&
                double.TryParse(rightOperandSrc, out double value2))
            {
                if (FullTagSource.StartsWith("{#ifge") && value1 >= value2)
                {
                    return true;
                }
                if (FullTagSource.StartsWith("{#ifgr") && value1 > value2)
                {
                    return true;
                }
            }
            // Reached after a failed comparison or when an operand of ge or gr is not a number.
            return false;
        }

       
        /// <summary>
        /// Scans from findFrom for the next tag and returns it in foundText with its index in
        /// position, or returns false when no '{#' remains.
        /// </summary>
        internal static bool GetNextIfElseEndIf(string sourceText, int findFrom, out string foundText, out int position, CancellationToken cancellation = default)
        {
            position = findFrom; foundText = string.Empty;
            do
            {
                cancellation.ThrowIfCancellationRequested();
                position = sourceText.IndexOf("{#", position);
                if (position == -1)
                    return false;
                if (sourceText[position..].StartsWith("{#else#}"))
                {
                    foundText = "{#else#}";
                    return true;
                }

                if (sourceText[position..].StartsWith("{#endif#}"))
                {
                    foundText = "{#endif#}";
                    return true;
                }
                // Match with a start index may succeed further on, so the Index check keeps only a
                // tag that begins exactly at this '{#'.
                Match ifMtch = (AnyIfExpression()).Match(sourceText, position);
                if (ifMtch.Success && ifMtch.Index == position)
                {
                    foundText = ifMtch.Value;
                    return true;
                }
                // Steps past the unrecognised '{#' and one more character before searching again.
                position += 3;
            } while (true);
        }

        /// <summary>
        /// Finds the first outermost block, scanning from the start of the text, and returns its
        /// tag and the positions of its if, else (-1 if none) and endif tags. It returns false when
        /// no tags remain, and it throws on unbalanced or misplaced tags.
        /// </summary>
        internal static bool SuperFindOfEndIf(string sourceText, out string TheIfToken, out int FoundIfPos, out int FoundElsePos,
            out int FoundEndIfPos, CancellationToken cancellation = default)
        {
            // Holds the open if tags and, above each one, at most one else; the stack depth is the
            // current nesting level.
            Stack<StackElementIf> sumOfAllIfTokens = new Stack<StackElementIf>();
            int localOffset = 0;
            FoundIfPos = -1; FoundElsePos = -1; FoundEndIfPos = -1;
            TheIfToken = string.Empty;
            do
            {
                cancellation.ThrowIfCancellationRequested();
                
                if (!GetNextIfElseEndIf(sourceText, localOffset, out string tokenTogetFromText, out int position, cancellation))
                {
                    if (sumOfAllIfTokens.Count != 0)
                        throw new SourceGeneratorException(Strings.NotCorrectIfElseEndif);
                    return false;
                }
                if (tokenTogetFromText.StartsWith("{#if"))
                {
                    sumOfAllIfTokens.Push(new StackElementIf() { ElementKind = true, position = position, Token = tokenTogetFromText });
                    localOffset = position + tokenTogetFromText.Length;
                    continue;
                }
                if (tokenTogetFromText.StartsWith("{#else#}"))
                {
                    if (sumOfAllIfTokens.Count == 0) throw new SourceGeneratorException(Strings.NotCorrectIfElseEndif);
                    // An else is accepted only directly above an open if, so a second else in the
                    // same block throws.
                    if (sumOfAllIfTokens.Peek().ElementKind)
                    {
                        sumOfAllIfTokens.Push(new StackElementIf() { ElementKind = false, position = position, Token = tokenTogetFromText });
                        localOffset = position + tokenTogetFromText.Length;
                        continue;
                    }
                    else throw new SourceGeneratorException(Strings.NotCorrectIfElseEndif);
                }
                if (tokenTogetFromText.StartsWith("{#endif#}"))
                {
                    if (sumOfAllIfTokens.Count == 0) throw new SourceGeneratorException(Strings.NotCorrectIfElseEndif);
                    StackElementIf afterElementTakenList = sumOfAllIfTokens.Pop();
                    // Closing an else also pops its if. In '{#ifdef A#}{#ifdef
                    // B#}{#endif#}{#else#}{#endif#}', the first endif closes B while A is still
                    // open, so scanning goes on. The last endif pops the else and A, empties the
                    // stack and returns A's positions.
                    if (!afterElementTakenList.ElementKind)
                    {
                        if (sumOfAllIfTokens.Count == 0) throw new SourceGeneratorException(Strings.NotCorrectIfElseEndif);
                        StackElementIf beforeElementTakenList = sumOfAllIfTokens.Pop();
                        if (beforeElementTakenList.ElementKind)
                        {
                            if (sumOfAllIfTokens.Count == 0)
                            {
                                FoundIfPos = beforeElementTakenList.position;
                                FoundElsePos = afterElementTakenList.position;
                                FoundEndIfPos = position;
                                TheIfToken = beforeElementTakenList.Token;
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (sumOfAllIfTokens.Count == 0)
                        {
                            FoundIfPos = afterElementTakenList.position;
                            FoundElsePos = -1;
                            FoundEndIfPos = position;
                            TheIfToken = afterElementTakenList.Token;
                            return true;
                        }
                    }
                    localOffset = position + tokenTogetFromText.Length;
                    continue;
                }
                // unexpected token - something wrong 
                throw new SourceGeneratorException(Strings.NotCorrectIfElseEndif);
            } while (true);
        }

        /// <summary>
        /// PreProcessing of defined text {#ifdef ...
        /// </summary>
        internal static string ApplyIfANYThisLevel(string sourceTextIn, ref Dictionary<string, string> dict,
            string decimalSeparator, ISourceGenLogger logger = default, System.Threading.CancellationToken cancelation = default)
        {
            // Each pass resolves one outermost block and then rescans from the start, so nested
            // blocks inside a kept branch are handled on later passes. The loop ends when no tag
            // is left, after the whole text goes through ExtractDefines once more.
            if (string.IsNullOrEmpty(sourceTextIn)) return sourceTextIn;
            string sourceText = sourceTextIn;
            while (true)
            {
                cancelation.ThrowIfCancellationRequested();
                if (!SuperFindOfEndIf(sourceText, out string IfToken, out var ifPos, out var elsePos, out var endIfPos, cancelation))
                {
                    string sourceTxt = SourcesGenInternal.ExtractDefines(sourceText, ref dict, true, cancelation);
                    return sourceTxt;
                }
                // The text before the block goes through ExtractDefines, with dict passed by ref,
                // before the condition is evaluated against dict.
                sourceText = SourcesGenInternal.ExtractDefines(sourceText[..ifPos], ref dict, true, cancelation) + sourceText[ifPos..];
                if (TagToCondition(IfToken, dict, decimalSeparator))
                {
                    cancelation.ThrowIfCancellationRequested();

                    // The kept branch ends at the else tag when there is one, and otherwise at the
                    // endif.
                    int RealEndPosition = elsePos != -1 && elsePos < endIfPos ? elsePos : endIfPos;

                    string CuttedText;
                    if (ifPos >= 0 && IfToken.Length > 0 && RealEndPosition > 0 &&  sourceText?.Length >= RealEndPosition)
                    {
                        CuttedText = SourcesGenInternal.ExtractDefines(
                            (sourceText ?? "")[(ifPos + IfToken.Length)..RealEndPosition], ref dict,
                            true, cancelation);
                    }
                    else
                    {
                        throw new SourceGeneratorException(Strings.NotCorrectIfElseEndif);
                    }

                    // The span from the if tag through the end of '{#endif#}' gives way to the
                    // kept branch; in 'a{#ifdef X#}b{#else#}c{#endif#}d' with X in dict, the
                    // extracted 'b' takes the place of the whole block.
                    sourceText = sourceText.Remove(ifPos, (endIfPos + "{#endif#}".Length) - ifPos);
                    sourceText = sourceText.Insert(ifPos, CuttedText);
                }
                else
                {
                    // A false condition keeps the else branch, from after '{#else#}' up to the
                    // endif, which is 'c' in the example above; with no else, the block leaves
                    // nothing behind.
                    if (elsePos < endIfPos && elsePos != -1)
                    {
                        int startPos = elsePos + "{#else#}".Length, endPos1 = endIfPos + "{#endif#}".Length;

                        cancelation.ThrowIfCancellationRequested();
                        string RemainedText = ((sourceText ?? "")[startPos..endIfPos]) ?? "";
                        RemainedText = SourcesGenInternal.ExtractDefines(RemainedText, ref dict, true, cancelation);

                        sourceText = sourceText?.Remove(ifPos, endPos1 - ifPos) ?? "";
                        sourceText = sourceText.Insert(ifPos, RemainedText);
                    }
                    else
                    {
                        sourceText = sourceText?.Remove(ifPos, (endIfPos + "{#endif#}".Length) - ifPos) ?? "";
                    }
                }
            }
        }

        /// <summary>
        /// Stack entry for SuperFindOfEndIf: ElementKind is true for an if tag and false for an
        /// else, position is the index of the tag's '{#', and Token is the full tag text.
        /// </summary>
        internal struct StackElementIf
        {
            public bool ElementKind;
            public int position;
            public string Token;
        }
      
    }
}
