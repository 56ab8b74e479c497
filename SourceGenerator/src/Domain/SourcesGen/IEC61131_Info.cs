/*
 * Maps a controller variable's declared type text to its storage size in bytes. It uses a fixed
 * table of elementary types and a Sprache grammar for one-dimensional array declarations.
 * GetIEC61131_Sizeof checks the table and the pointer prefixes first, then hands any other text to
 * GetVarType, which tries the array grammar and otherwise reads a bare name. For an array, the
 * element type is sized by a recursive call and multiplied by the element count. The two methods
 * return tuples whose items come in different orders.
 */
using SourceGenerator.PublicComponents.Exceptions;
using System;
using System.IO;
using System.Linq;
using SourceGenerator.Properties;
using Sprache;

namespace SourceGenerator.Domain.SourcesGen
{
    internal static class IEC61131_Info
    {
        /// <summary>
        /// A name must begin with a letter and may continue with letters, digits or underscores;
        /// Parse stops at the first other character, so 'Motor_1.Speed' yields 'Motor_1'.
        /// </summary>
        private static readonly Parser<string> identifier =
            from first in Parse.Letter.Once().Text()
            from rest in Parse.LetterOrDigit.XOr(Parse.Char('_')).Many().Text()
            select first + rest;

        /// <summary>
        /// Matches text such as 'array [1..10] of int', where Token lets whitespace sit around each
        /// part while the keywords array and of are compared case-sensitively. The tuple holds the
        /// match flag, the element type name, and then the start and end bound text.
        /// </summary>
        private static readonly Parser<Tuple<bool, string, string, string>> array_declare2 =
            from adr in Parse.String("array").Token().Text()
            from openDelim in Parse.Char('[').Token()
            from startIndex in Parse.Digit.Many().Token().Text().Or(identifier)
            from btw in Parse.String("..").Token().Text()
            from endIndex in Parse.Digit.Many().Token().Text().Or(identifier)
            from closeDelim in Parse.Char(']').Token()
            from ofDelim in Parse.String("of").Token().Text()
            from id in identifier
            select Tuple.Create(adr.Length > 0, id, startIndex, endIndex);

        /// <summary>
        /// Get IEC type size
        /// </summary>
        ///<param name="type_size"> The size of the type may be omitted if the type is explicitly described</param>
        /// <returns>is_array, size in bytes, VarType, start index, end index</returns>
        internal static Tuple<bool, uint, String /*VarType*/, int, int> GetIEC61131_Sizeof(string type, int? type_size)
        {
            // Together with the next check, a null type always throws, whatever type_size holds.
            if (type == null && !type_size.HasValue) throw new SourceGeneratorException(Strings.UnknownChannalTypeOrTypeSize);
            // Any supplied type_size also throws, so only the type text decides the result.
            if (type_size.HasValue)
            {
                throw new SourceGeneratorException(Strings.UnknownChannalTypeOrTypeSize);
            }
            // Matching uses the lower-cased text, and the returned VarType is lower-cased too;
            // scalars report start index -1 and end index 1.
            switch ((type ?? "").ToLower())
            {
                case "bool":
                    return Tuple.Create<bool, uint, String, int, int>(false, 1, (type ?? "").ToLower(), -1, 1);
                case "byte":
                    return Tuple.Create<bool, uint, String, int, int>(false, 1, (type ?? "").ToLower(), -1, 1);
                case "sint":
                    return Tuple.Create<bool, uint, String, int, int>(false, 1, (type ?? "").ToLower(), -1, 1);
                case "usint":
                    return Tuple.Create<bool, uint, String, int, int>(false, 1, (type ?? "").ToLower(), -1, 1);
                case "word":
                    return Tuple.Create<bool, uint, String, int, int>(false, 2, (type ?? "").ToLower(), -1, 1);
                case "int":
                    return Tuple.Create<bool, uint, String, int, int>(false, 2, (type ?? "").ToLower(), -1, 1);
                case "uint":
                    return Tuple.Create<bool, uint, String, int, int>(false, 2, (type ?? "").ToLower(), -1, 1);
                case "time":
                case "tod":
                case "time_of_day":
                    return Tuple.Create<bool, uint, String, int, int>(false, 8, (type ?? "").ToLower(), -1, 1);
                case "date":
                    return Tuple.Create<bool, uint, String, int, int>(false, 8, (type ?? "").ToLower(), -1, 1);
                case "dt":
                case "date_and_time":
                    return Tuple.Create<bool, uint, String, int, int>(false, 8, (type ?? "").ToLower(), -1, 1);
                case "dword":
                    return Tuple.Create<bool, uint, String, int, int>(false, 4, (type ?? "").ToLower(), -1, 1);
                case "dint":
                case "enum":
                    return Tuple.Create<bool, uint, String, int, int>(false, 4, (type ?? "").ToLower(), -1, 1);
                case "udint":
                    return Tuple.Create<bool, uint, String, int, int>(false, 4, (type ?? "").ToLower(), -1, 1);
                case "real":
                    return Tuple.Create<bool, uint, String, int, int>(false, 4, (type ?? "").ToLower(), -1, 1);
                case "lword":
                    return Tuple.Create<bool, uint, String, int, int>(false, 8, (type ?? "").ToLower(), -1, 1);
                case "lint":
                    return Tuple.Create<bool, uint, String, int, int>(false, 8, (type ?? "").ToLower(), -1, 1);
                case "ulint":
                    return Tuple.Create<bool, uint, String, int, int>(false, 8, (type ?? "").ToLower(), -1, 1);
                case "lreal":
                    return Tuple.Create<bool, uint, String, int, int>(false, 8, (type ?? "").ToLower(), -1, 1);
                case "ltod":
                case "ldate":
                case "ltime":
                case "ldt":
                case "ldate_and_time":
                case "ltime_of_day":
                    return Tuple.Create<bool, uint, String, int, int>(false, 8, (type ?? "").ToLower(), -1, 1);
                case "string":
                    // Plain string and wstring get fixed sizes of 80 and 160 bytes.
                    return Tuple.Create<bool, uint, String, int, int>(false, 80, (type ?? "").ToLower(), -1, 1);
                case "wstring":
                    return Tuple.Create<bool, uint, String, int, int>(false, 160, (type ?? "").ToLower(), -1, 1);
                default:
                    // for pointers size of it is always 8 byte for 64bits systems
                    if ((type ?? "").StartsWith("pointer", StringComparison.CurrentCultureIgnoreCase) ||
                        (type ?? "").StartsWith("ref_to", StringComparison.CurrentCultureIgnoreCase)
                        )
                    {
                        // Only the prefix is matched, so any text starting with pointer or ref_to,
                        // in any letter case, gets 8 bytes and is returned whole in lower case.
                        return Tuple.Create<bool, uint, String, int, int>(false, 8, (type ?? "").ToLower(), -1, 1);
                    }
                    // GetVarType returns either array bounds with an element type or the leading
                    // name; text that starts with neither lets a Sprache ParseException escape
                    // from here.
                    Tuple<bool, int, int, String> VarTypeInfo = GetVarType(type ?? throw new SourceGeneratorException(Strings.UnexpectedNullForTypeInChannal));
                    if (!VarTypeInfo.Item1) // If this is not an array or access through functions
                    {
                       
                        // Any unlisted non-array name, such as a user-defined type, is sized as 4
                        // bytes.
                        return Tuple.Create<bool, uint, String, int, int>(false, 4 /* Suppose is a enumeration or defined type name */, (type ?? "").ToLower(), -1, 1);
                    }
                    
                    // Array size is element size times element count: 'array [1..10] of int' gives
                    // 2 * (1 + 10 - 1) = 20 bytes, VarType 'int', start 1, end 10. The element
                    // type is passed with no size, so the recursive call does not throw.
                    return Tuple.Create<bool, uint, String, int, int>(
                        true,
                        GetIEC61131_Sizeof(VarTypeInfo.Item4, default).Item2 * (uint)(1 + VarTypeInfo.Item3 - VarTypeInfo.Item2),
                        VarTypeInfo.Item4,
                        VarTypeInfo.Item2,
                        VarTypeInfo.Item3
                        );
            }
        }

        public static Tuple<bool, int, int, string> GetVarType(string VarType)
        {
            // get the var name
            try
            {
                // Sprache's Parse throws when the text is not an array declaration, and the empty
                // catch below then falls through to reading a plain name.
                Tuple<bool, string, string, string> identified = array_declare2.Parse(VarType);
                if (identified.Item1)
                {
                    if (Int32.TryParse(identified.Item3, out int startIndex) && Int32.TryParse(identified.Item4, out int endIndex) && startIndex <= endIndex)
                    {
                        // For example, 'array [0..7] of byte' gives (true, 0, 7, 'byte'); both
                        // bounds must be integers, with the start not above the end.
                        return Tuple.Create<bool, int, int, String>(true, startIndex, endIndex, identified.Item2);
                    }
                    else throw new SourceGeneratorException(Strings.WrongArrayIndex);
                }
            }
            catch (ParseException) { }

            // The name keeps its case; GetIEC61131_Sizeof returns an array's element name as it
            // is, but for a scalar it returns its own lower-cased input rather than this name.
            String? typeName = identifier.Parse(VarType);
            return Tuple.Create<bool, int, int, String>(false, -1, -1, typeName ?? throw new SourceGeneratorException(String.Format(Strings.UnknownTypeOfVariable, typeName ?? "")));
        }
    }
}
