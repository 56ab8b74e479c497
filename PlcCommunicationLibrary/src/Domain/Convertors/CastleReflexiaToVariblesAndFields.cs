/*
 * Turns a controller's binary symbol-table replies into SymbolVariable objects, splits value
 * replies into one byte buffer per variable, and packs values for writing back. TypeSize finds
 * unmanaged sizes by emitting a one-instruction sizeof method for each type and caching the
 * result. The symbol readers parse an 8-byte header, then walk length-prefixed records with one
 * running offset. They reuse any variable in the caller's list with the same Id and Position and
 * append new ones to that list. BlobToValues looks variables up in that same list, so the symbol
 * tables must be decoded before values are read.
 */
using PlcCommunicationLibrary.Domain.ServiceSymbols;
using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions;
using PlcCommunicationLibrary.Public.ServiceSymbols;
using System.Collections;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace PlcCommunicationLibrary.Domain.Convertors;

/// <summary>
/// Реализация кэшированного получения размера структуры 
/// </summary>
internal static class TypeSize
{
    /// <summary>
    /// Shared across threads; each Type's size is computed once by GetTypeSize and reused on every
    /// later call.
    /// </summary>
    private static ConcurrentDictionary<Type, int> _cache = new ConcurrentDictionary<Type, int>();

    /// <summary>
    /// Реализация с кэшированием для получения размера структуры в байтах
    /// </summary>
    /// <typeparam name="T">Требуемая структура</typeparam>
    /// <param name="value">Переменная</param>
    /// <returns>Размер в байтах требуемой структуры</returns>
    public static int GetSize<T>(this T value)
    {
        // For an array type, typeof(T) describes only the array, so the size is the element size
        // times the length of the value.
        if (typeof(T).IsArray)
        {
            int InnerSize = GetTypeSize(typeof(T).GetElementType() ?? throw new Exception("Not possible null type refence"));
            // Only dimension 0 is counted: an int[4] gives 4 * 4 = 16. A null array makes the
            // conditional chain null, so 0 * InnerSize, that is 0, is returned.
            return (value as Array)?.GetLength(0) * InnerSize ?? 0 * InnerSize;
        }

        return GetTypeSize(typeof(T));
    }

    /// <summary>
    /// Получение размера структуры в байтах
    /// </summary>
    /// <param name="type">Структура</param>
    /// <returns>Размер в байтах</returns>
    private static int GetTypeSize(Type type)
    {
        // GetOrAdd runs the factory only on a cache miss, so the costly IL emit and invoke happen
        // about once per type.
        return _cache.GetOrAdd(type, x =>
        {
            var dynamicMethod = new System.Reflection.Emit.DynamicMethod("SizeOfType", typeof(int), Type.EmptyTypes);

            var ilGenerator = dynamicMethod.GetILGenerator();

            // The IL sizeof opcode gives the runtime size of the type, which can differ from
            // Marshal.SizeOf for types whose marshalled layout differs from their managed one.
            ilGenerator.Emit(System.Reflection.Emit.OpCodes.Sizeof, type);
            ilGenerator.Emit(System.Reflection.Emit.OpCodes.Ret);

            // The emitted method always returns an int, so the 0 fallback applies only if Invoke
            // returned null.
            return (int)(dynamicMethod.Invoke(null, null) ?? 0);
        });
    }
}

/// <summary>
/// Реализация кастования byte[] данных в переменные и описания полей структуры.
/// </summary>
internal static class CastleReflexiaToVariblesAndFields
{
    /// <summary>
    /// Pack = 1 keeps the fields back to back with no padding, so the struct matches the 8-byte
    /// header on the wire: Reserv then Count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SymbolsSliceAnswer
    {
        public uint Reserv;
        /// <summary>
        /// The number of symbol records that follow the header; the readers loop exactly this many
        /// times.
        /// </summary>
        public uint Count;
    };

    /// <summary>
    /// With Pack = 1 this is 5 * 8 + 4 = 44 bytes, the fixed part of each symbol record. A name and
    /// a type string follow it, each prefixed by one length byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct OneSymbolAnswer
    {
        public ulong Id;
        public ulong IdOfType;
        public ulong SizeOfSymbol;
        public ulong CountFields;
        public ulong Position;
        public byte Kind;
        public byte StringEncoding;
        public byte reserv1;
        public byte reserv2;
    };

    /// <summary>
    /// Reads only the first 8 bytes of the blob into the header struct through unmanaged memory. A
    /// shorter blob raises InvalidTranslationException.
    /// </summary>
    internal static SymbolsSliceAnswer ByteArrayToSymbolsSliceAnswer(byte[] bytes)
    {
        int structSize = Marshal.SizeOf(typeof(SymbolsSliceAnswer));
        if (structSize > bytes.Length)
        {
            throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, 0));
        }
        var geted = Marshal.AllocHGlobal(structSize);
        
        try
        {
            Marshal.Copy(bytes, 0, geted, structSize);
            return Marshal.PtrToStructure<SymbolsSliceAnswer>(geted);
        }
        finally
        {
            Marshal.FreeHGlobal(geted);
        }
    }

    /// <summary>
    /// Reads one record at offset and moves offset past the 44 fixed bytes, the name and the type,
    /// so the next call starts at the next record. Name and theType are returned through ref.
    /// </summary>
    internal static OneSymbolAnswer ByteArrayToOneSymbolAnswer(byte[] bytes, ref int offset, ref string Name, ref string theType)
    {
        int structSize = Marshal.SizeOf(typeof(OneSymbolAnswer));
        if ((bytes?.Length ?? 0) - offset < structSize)
        {
            throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offset));
        }
        var geted = Marshal.AllocHGlobal(structSize);

        try
        {
            // The unmanaged buffer is freed in finally even when a bounds check below throws
            // midway.
            Marshal.Copy(bytes ?? throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offset)), offset, geted, structSize);
            // Example: the first record starts at 8, right after the header, so its fixed part
            // ends at offset 52, where the name length byte sits.
            offset += structSize;

            OneSymbolAnswer result = Marshal.PtrToStructure<OneSymbolAnswer>(geted);

            // The name length byte must exist before it is read.
            if ((offset + 1) > bytes.Length)
            {
                throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offset + structSize));
            }

            int lenOfName = bytes[offset];
            // A zero length means no name. "::" is stored instead, and only the length byte is
            // skipped.
            if (lenOfName == 0)
            {
                Name = "::";
                offset += 1;
            }
            else
            {
                if (((offset + 1 + lenOfName) > bytes.Length))
                {
                    throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offset + lenOfName + 1));
                }

                // One extra byte is left for a zero terminator, which the filter below drops
                // again.
                byte[] nameBytes = new byte[lenOfName + 1];
                offset += 1;

                Buffer.BlockCopy(bytes, offset, nameBytes, 0, lenOfName);
                nameBytes[lenOfName] = 0;
                // Zero bytes are dropped and the ASCII text is trimmed, so a padded name such as
                // "ab\0 " becomes "ab".
                Name = System.Text.Encoding.ASCII.GetString(new ReadOnlySpan<byte>([..(from x in nameBytes where x !=0 select x)])).Trim();
                // Example: a length byte of 3 at 52 puts the name at 53..55 and leaves offset at
                // 56, the type's length byte.
                offset += lenOfName;
            }

            // The type string uses the same layout as the name: one length byte, then that many
            // ASCII bytes, and "::" when the length is zero.
            if ((offset + 1) > bytes.Length)
            {
                throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offset));
            }
            int lenOfType = bytes[offset];
            if (lenOfType == 0)
            {
                theType = "::";
                offset += 1;
            }
            else
            {
                byte[] typeBytes = new byte[lenOfType + 1];

                if ((offset + 1 + lenOfType) > bytes.Length)
                {
                    throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offset));
                }

                Buffer.BlockCopy(bytes, offset + 1, typeBytes, 0, lenOfType);
                typeBytes[lenOfType] = 0;

                theType = System.Text.Encoding.ASCII.GetString(new ReadOnlySpan<byte>([.. (from x in typeBytes where x != 0 select x)])).Trim();
                // Skips the length byte and the type bytes together. A type length of 0 at 56
                // would instead leave offset at 57.
                offset += (lenOfType + 1);
            }

            return result;
        }
        finally
        {
            Marshal.FreeHGlobal(geted);
        }
    }

    /// <summary>
    /// Преобразование массива байтов в переменные иерархии
    /// </summary>
    /// <param name="ExistsVariables">Список ранее полученных переменных</param>
    /// <param name="areaId">Область символов переменных</param>
    /// <param name="root">Текущий рут символов переменных</param>
    /// <param name="BlobForConvert">Массив символов переменных</param>
    /// <returns>Перечень символов переменных</returns>
    /// <exception cref="InvalidTranslationException"></exception>
    public static IEnumerable<IVariable> BlobToVariables(ref List<SymbolVariable> ExistsVariables, byte areaId, BaseSymbolRoot root, byte[] BlobForConvert, CancellationToken token = default(CancellationToken))
    {
        // A null blob is rejected before any parsing.
        var BlobForConvertNotNull = BlobForConvert ?? throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage);
        var gotVars = new List<IVariable>();
        
        // A blob of 8 bytes or fewer holds at most the header and no record, so it is rejected
        // rather than decoded.
        if (BlobForConvert.Length <= 8)
        {
            throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, 0));
        }

        var sliceAnswer = ByteArrayToSymbolsSliceAnswer(BlobForConvertNotNull);

        int iter = 0;
        string s_name = string.Empty, s_type = string.Empty;
        // Despite the name, this is the running read offset. It starts at the header size, 8, and
        // ByteArrayToOneSymbolAnswer advances it.
        var symbolSize = Marshal.SizeOf(typeof(SymbolsSliceAnswer));
        // The post-increment makes the body run exactly Count times; for Count 0 it never runs and
        // an empty sequence is returned.
        while (iter++ < sliceAnswer.Count)
        {
            // Cancellation is checked once per record, so a long table can be stopped between
            // records.
            token.ThrowIfCancellationRequested();

            var theSymbol = ByteArrayToOneSymbolAnswer( BlobForConvertNotNull,
                                                        ref symbolSize, 
                                                        ref s_name,
                                                        ref s_type
                                                      );

            // Id plus Position identify a variable. A symbol seen in an earlier reply is returned
            // as the same object instead of a duplicate.
            var currentVar =  ExistsVariables.FirstOrDefault(x => x.Id == theSymbol.Id && x.Position == theSymbol.Position);
            if(currentVar == null)
            {
                // Top-level variables get a null owner. BlobToValues later walks Owner links up to
                // such a variable.
                SymbolVariable newVar = new(root,
                                            null,
                                            areaId,
                                            theSymbol.Id,
                                            theSymbol.IdOfType,
                                            theSymbol.SizeOfSymbol,
                                            theSymbol.CountFields,
                                            theSymbol.Kind,
                                            theSymbol.StringEncoding,
                                            s_name,
                                            s_type);

                gotVars.Add(newVar);
                // The caller's list is changed in place, so later calls and BlobToValues see this
                // variable.
                ExistsVariables.Add(newVar);
            }
            else
            {
                // Known variables are still returned, so the result covers every record in the
                // reply.
                gotVars.Add(currentVar);
            }

        }
        return gotVars.AsEnumerable();
    }

    /// <summary>
    /// Получение под-переменных от текущей переменной
    /// </summary>
    /// <param name="ExistsVariables">Список ранее полученных переменных</param>
    /// <param name="AreaID">Область символов переменных</param>
    /// <param name="root">Текущий рут символов переменных</param>
    /// <param name="TheVariableOwner">Текущая переменная владица под-переменными</param>
    /// <param name="BlobForConvert">Массив под-переменных</param>
    /// <returns>Перечень под-переменных</returns>
    /// <exception cref="InvalidTranslationException"></exception>
    public static IEnumerable<IVariable> BlobToSubFields(ref List<SymbolVariable> ExistsVariables, byte AreaID, BaseSymbolRoot root, SymbolVariable TheVariableOwner, byte[] BlobForConvert, CancellationToken token = default(CancellationToken))
    {
        var BlobForConvertNotNull = BlobForConvert ?? throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage);
        var gotVars = new List<IVariable>();

        if (BlobForConvert.Length <= 8)
        {
            throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, 0));
        }
        var sliceAnswer = ByteArrayToSymbolsSliceAnswer(BlobForConvertNotNull);

        
        int iter = 0;
        string s_name = string.Empty, s_type = string.Empty;
        // Parsing starts right after the 8-byte header, as in BlobToVariables.
        var symbolSize = Marshal.SizeOf(typeof(SymbolsSliceAnswer));
        while (iter++ < sliceAnswer.Count)
        {
            token.ThrowIfCancellationRequested();

            var theSymbol = ByteArrayToOneSymbolAnswer( BlobForConvertNotNull, ref symbolSize, ref s_name, ref s_type);

            // Variables already known by Id and Position are reused, so the owner check below runs
            // only when a new field is created.
            var currentVar = ExistsVariables.FirstOrDefault(x => x.Id == theSymbol.Id && x.Position == theSymbol.Position);
            if (currentVar == null)
            {
                // The fourth argument here is theSymbol.Position, where BlobToVariables passes
                // theSymbol.Id. Each new field is linked to TheVariableOwner.
                SymbolVariable newVar = new(root,
                                        TheVariableOwner ?? throw new InvalidTranslationException(Strings.PlcCommUnknownVariableExceptionMessage),
                                        AreaID,
                                        theSymbol.Position,
                                        theSymbol.IdOfType,
                                        theSymbol.SizeOfSymbol,
                                        theSymbol.CountFields,
                                        theSymbol.Kind,
                                        theSymbol.StringEncoding,
                                        s_name,
                                        s_type);


                gotVars.Add(newVar);
                ExistsVariables.Add(newVar);
            }
            else
            {
                gotVars.Add(currentVar);
            }
            
        }
        return gotVars.AsEnumerable();
    }

    /// <summary>
    /// Получение значений переменных
    /// </summary>
    /// <param name="ExistsVariables">Список ранее полученных зарегистрированных переменных</param>
    /// <param name="readedList">Список переменных который необходимо получить</param>
    /// <param name="BlobForConvert">Массив байтов переменных</param>
    /// <returns>Перечень значений переменных</returns>
    /// <exception cref="InvalidTranslationException"></exception>
    public static async Task<IEnumerable<VariableValue>> BlobToValues(List<SymbolVariable> ExistsVariables, IEnumerable<IVariable> readedList, byte[] BlobForConvert, CancellationToken token = default(CancellationToken))
    {
        var BlobForConvertNotNull = BlobForConvert ?? throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage);

        var gotValues = new List<VariableValue>();

        // An empty reply yields no values, but a reply of 1 to 3 bytes cannot hold the count and
        // is rejected.
        if (BlobForConvert.Length == 0)
        {
            return gotValues.AsEnumerable();
        }

        if (BlobForConvert.Length < sizeof(uint))
        {
            throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, 0));
        }

        // Reply layout: a uint count, then count pairs of ulong Id and ulong Position, then the
        // value bytes in the same order.
        uint countVars = BitConverter.ToUInt32(BlobForConvert, 0);
        if (countVars == 0)
        {
            return Array.Empty<VariableValue>();
        }
        int offsetIdAndPos = sizeof(uint);
        // Computed in long so a large count cannot overflow int. Example: a count of 2 gives 4 + 2
        // * 16 = 36, so the values start at byte 36.
        long headerLength = offsetIdAndPos + (long)countVars * (sizeof(ulong) + sizeof(ulong));
        if (headerLength > BlobForConvert.Length)
        {
            throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offsetIdAndPos));
        }
        int varValuesOffset = (int)headerLength;

        int iter = 0;

        while (iter < countVars)
        {
            token.ThrowIfCancellationRequested();

            ulong idOfVar = BitConverter.ToUInt64(BlobForConvert, offsetIdAndPos);
            offsetIdAndPos += sizeof(ulong);

            ulong positionOfVar = BitConverter.ToUInt64(BlobForConvert, offsetIdAndPos);
            offsetIdAndPos += sizeof(ulong);

            // Lookup is by Id only, and the first match in the list is used.
            IVariable curIVariable = ExistsVariables?.FirstOrDefault(x => x?.Id == idOfVar) ?? throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offsetIdAndPos));
            // Climbs Owner links to the top-level variable, because GetChild below resolves the
            // Position from there.
            while (curIVariable is SymbolVariable varToCheck && varToCheck.Owner != null)
            {
                curIVariable = varToCheck.Owner ?? throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offsetIdAndPos));
            }
            IVariable? needGetVariable;
            // Position 0 means the top-level variable itself; any other Position names a field
            // reached through GetChild.
            if (positionOfVar == 0)
            {
                needGetVariable = curIVariable;
            }
            else
            {
                needGetVariable = await ((curIVariable as SymbolVariable)?.GetChild(positionOfVar, token) ?? throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offsetIdAndPos)));
            }
            IVariable resultVariable = needGetVariable ?? throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offsetIdAndPos));
            // Each value takes exactly TypeLength bytes, so the offsets stay aligned only if every
            // TypeLength matches what the controller sent.
            int SizeOfVarValue = (int)resultVariable.TypeLength;

            // A negative size after the cast to int, or fewer bytes left than the value needs,
            // raises InvalidTranslationException.
            if (SizeOfVarValue < 0 || (BlobForConvertNotNull.Length - varValuesOffset) < SizeOfVarValue)
            {
                throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, varValuesOffset));
            }

            VariableValue variableRead = new()
            {
                Variable = resultVariable ?? throw new InvalidTranslationException(String.Format(Strings.PLCCommSymbolUnexpectedLen, offsetIdAndPos)),
                Buffer = new byte[SizeOfVarValue]
            };
            // Each value gets its own copy of its bytes; the next value starts right after it.
            Array.Copy(BlobForConvert, varValuesOffset, variableRead.Buffer, 0, SizeOfVarValue);
            varValuesOffset += SizeOfVarValue;

            gotValues.Add(variableRead);
            iter++;
        }

        return gotValues.AsEnumerable();
    }

    /// <summary>
    /// Преобразование для записи переменных
    /// </summary>
    /// <param name="writeList">Перечень переменных для записи</param>
    /// <returns>Массив-дампов для записи</returns>
    public static byte[] ValuesToBlob(IEnumerable<VariableValue> writeList)
    {
        // Writes the 16-byte Id and Position pairs for every entry, in list order, before any
        // value bytes. An entry whose Variable is not a SymbolVariable is written as Id 0 and
        // Position 0.
        var SerializeVarIDAndPosition = from x in writeList
                                        from y in BitConverter.GetBytes(x.Variable is SymbolVariable ? (ulong)((SymbolVariable)x.Variable).Id : 0).AsEnumerable<byte>()
                                                    .Concat(BitConverter.GetBytes(x.Variable is SymbolVariable ? (ulong)((SymbolVariable)x.Variable).Position : 0).AsEnumerable<byte>())
                                        select y;

        // A null Buffer adds no bytes. The value bytes are not padded to TypeLength.
        IEnumerable<byte> SerializeValue =  from x in writeList
                                            from y in (x.Buffer?.AsEnumerable<byte>() ?? Array.Empty<byte>())
                                                select y;

        // Unlike a read reply, no count prefix is written. Example: two entries give 32 bytes of
        // pairs, followed by both buffers back to back.
        return SerializeVarIDAndPosition.Concat(SerializeValue).ToArray();
    }
}
