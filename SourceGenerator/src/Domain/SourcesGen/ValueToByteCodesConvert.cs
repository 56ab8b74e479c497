/*
 * Turns one configured value into per-byte hex codes keyed as bytecode(i).Name, plus
 * bytecode(*).Name holding them all joined by commas. Strings become UTF-8 bytes padded with 00 up
 * to the byte size. Numbers are parsed by width and signedness, written with BitConverter in the
 * machine's byte order, and each byte becomes 16#XX. Unparsable or blank numbers become 0 instead
 * of failing.
 */
using SourceGenerator.PublicComponents.Exceptions;
using System.Globalization;
using System.Text;

namespace SourceGenerator.Domain.SourcesGen;
internal static class ValueToByteCodesConvert
{
	/// <summary>
	/// устарело, больше не используется
	/// </summary>
	internal static Dictionary<string, string> MakeByteCode(IReadOnlyDictionary<string, string> ReplacingDictionary, string SourceForPrefix, string inputType, uint TypeSizeBytes)
	{
		string sourceString;
		var NewStringAndKeysDictionary = new Dictionary<string, string>();
		// The value is looked up under the same name that becomes the key suffix, and a missing
		// name throws.
		if (!ReplacingDictionary.TryGetValue(SourceForPrefix, out sourceString))
		{
			throw new SourceGeneratorException(Properties.Strings.UnknownValueForCalcByteCode);
		}
		bool IsSigned = IsSignedType(inputType);
		byte[] tempBytes;
		if (inputType.Equals("string", StringComparison.CurrentCultureIgnoreCase))
		{
			//проверка на строку, начинающуюся и заканчивающуюся на '
			if (!sourceString.StartsWith('\'') || !sourceString.EndsWith('\''))
			{
				throw new SourceGeneratorException(Properties.Strings.StringNeedDelimiters);
			}
			sourceString = sourceString[1..^1];
			tempBytes = Encoding.UTF8.GetBytes(sourceString);
			for (int i = 0; i < TypeSizeBytes; i++)
			{
				NewStringAndKeysDictionary["bytecode(" + i.ToString() + ")." + SourceForPrefix] = "16#" + (i >= tempBytes.Length ? "00" : Convert.ToHexString(tempBytes, i, 1));
			}
		}
		else
		{
			if (string.IsNullOrWhiteSpace(sourceString))
			{
				sourceString = "0";
			}
			// Only sizes 1, 2, 4 and 8 are accepted for non-string types, and any other size
			// throws.
			switch (TypeSizeBytes)
			{
				case 1:
					{
						if (IsSigned)
						{
							if (!sbyte.TryParse(sourceString, out var inpt88))
							{
								inpt88 = 0;
							}
							// unchecked keeps the two's complement bits, so -1 becomes 16#FF.
							tempBytes = [unchecked((byte)inpt88)];
						}
						else
						{
							if (!byte.TryParse(sourceString, out var inptB))
							{
								inptB = 0;
							}
							tempBytes = [inptB];
						}
						NewStringAndKeysDictionary["bytecode(0)." + SourceForPrefix] = "16#" + Convert.ToHexString(tempBytes);
					}
					break;

				case 2:
					{
						UInt16 inptU16 = 0;
						Int16 inptS16 = 0;
						if (IsSigned)
						{
							if (!Int16.TryParse(sourceString, out inptS16))
							{
								inptS16 = 0;
							}
						}
						else
						{
							if (!UInt16.TryParse(sourceString, out inptU16))
							{
								inptU16 = 0;
							}
						}
						// For a signed 2-byte value -2, a little-endian machine gives bytes FE FF,
						// so bytecode(0) is 16#FE and bytecode(1) is 16#FF.
						tempBytes = IsSigned
							? BitConverter.GetBytes(inptS16)
							: BitConverter.GetBytes(inptU16);
						for (int i = 0; i < TypeSizeBytes; i++)
						{
							NewStringAndKeysDictionary["bytecode(" + i.ToString() + ")." + SourceForPrefix] = "16#" + Convert.ToHexString(tempBytes, i, 1);
						}
					}
					break;
				case 4:
					{
						UInt32 inptU32 = 0;
						Int32 inptS32 = 0;
						float inptFloat = 0;
						// REAL in any letter case takes the float path; other types fall to the
						// integer branch.
						if (inputType.Equals("REAL", StringComparison.OrdinalIgnoreCase))
						{
							CultureInfo ci = CultureInfo.CurrentCulture;
							// The dot is swapped for the current culture's number decimal
							// separator before parsing with the current culture, so "1.5" can be
							// read where the separator is a comma.
							if (!float.TryParse(sourceString.Replace(".", ci.NumberFormat.NumberDecimalSeparator), out inptFloat))
							{
								inptFloat = 0;
							}
							tempBytes = BitConverter.GetBytes(inptFloat);
						}
						else
						{
							if (IsSigned)
							{
								if (!Int32.TryParse(sourceString, out inptS32))
								{
									inptS32 = 0;
								}
							}
							else
							{
								if (!UInt32.TryParse(sourceString, out inptU32))
								{
									inptU32 = 0;
								}
							}
							tempBytes = IsSigned
								? BitConverter.GetBytes(inptS32)
								: BitConverter.GetBytes(inptU32);
						}
						for (int i = 0; i < TypeSizeBytes; i++)
						{
							NewStringAndKeysDictionary["bytecode(" + i.ToString() + ")." + SourceForPrefix] = "16#" + Convert.ToHexString(tempBytes, i, 1);
						}
					}
					break;
				case 8:
					{
						UInt64 inptU64 = 0;
						Int64 inptS64 = 0;
						double inptDouble = 0;
						if (inputType.Equals("LREAL", StringComparison.OrdinalIgnoreCase))
						{
							CultureInfo ci = CultureInfo.CurrentCulture;
							if (!double.TryParse(sourceString.Replace(".", ci.NumberFormat.NumberDecimalSeparator), out inptDouble))
							{
								inptDouble = 0;
							}
							tempBytes = BitConverter.GetBytes(inptDouble);
						}
						else
						{
							if (IsSigned)
							{
								if (!Int64.TryParse(sourceString, out inptS64))
								{
									inptS64 = 0;
								}
							}
							else
							{
								if (!UInt64.TryParse(sourceString, out inptU64))
								{
									inptU64 = 0;
								}
							}
							tempBytes = IsSigned
								? BitConverter.GetBytes(inptS64)
								: BitConverter.GetBytes(inptU64);
						}
						for (int i = 0; i < TypeSizeBytes; i++)
						{
							NewStringAndKeysDictionary["bytecode(" + i.ToString() + ")." + SourceForPrefix] = "16#" + Convert.ToHexString(tempBytes, i, 1);
						}
					}
					break;
				default:
					throw new SourceGeneratorException(Properties.Strings.UnknownTypeOfVariable);
			}
		}
		// Values are joined in the dictionary's enumeration order, and the last comma is then cut,
		// so at least one byte entry is needed.
		var tStr = "";
		foreach (var pp in NewStringAndKeysDictionary.Values)
		{
			tStr += pp.ToString() + ",";
		}
		tStr = tStr[..^1];
		NewStringAndKeysDictionary["bytecode(*)." + SourceForPrefix] = tStr;
		return NewStringAndKeysDictionary;
	}

	private static bool IsSignedType(string inputType)
	{
		if (inputType == null)
		{
			throw new SourceGeneratorException(Properties.Strings.UnknownChannalTypeOrTypeSize);
		}
		// Lowering makes the match case-insensitive, so "Int" and "INT" are both signed, and REAL
		// and LREAL are in the signed set as well.
		return (inputType ?? "").ToLower() switch
		{
			"sint" => true,
			"int" => true,
			"dint" => true,
			"real" => true,
			"lint" => true,
			"lreal" => true,
			_ => false,
		};
	}
}
