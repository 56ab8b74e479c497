/*
 * Turns type signatures read from metadata into type names written as Type.ToString writes them:
 * "Ns.Name", "Ns.Outer+Inner", "Ns.Name`1[Ns.Arg]", "System.Int32[]". AssemblyLoader compares the
 * name of a generic base class with typeof(T).ToString() this way, without loading the file.
 */
using System.Collections.Immutable;
using System.Reflection.Metadata;

namespace MicroKernel;

/// <summary>
/// Each method returns one piece of a type's name, and the metadata decoder joins these pieces into
/// the full name.
/// </summary>
internal sealed class SimpleTypeNameProvider : ISignatureTypeProvider<string, object?>
{
    /// <summary>
    /// Each PrimitiveTypeCode member is named like its System type, so Int32 gives "System.Int32".
    /// </summary>
    public string GetPrimitiveType(PrimitiveTypeCode typeCode) => "System." + typeCode;

    public string GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind)
    {
        var definition = reader.GetTypeDefinition(handle);
        var name = reader.GetString(definition.Name);

        // A nested type recurses through its declaring types, so only the outermost one adds a
        // namespace: Inner in Outer in Ns gives "Ns.Outer+Inner".
        return definition.IsNested
            ? GetTypeFromDefinition(reader, definition.GetDeclaringType(), rawTypeKind) + "+" + name
            : Qualify(reader.GetString(definition.Namespace), name);
    }

    public string GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind)
    {
        var reference = reader.GetTypeReference(handle);
        var name = reader.GetString(reference.Name);

        // A resolution scope that is a type reference means the type is nested; any other scope
        // ends the recursion with the qualified name.
        return reference.ResolutionScope.Kind == HandleKind.TypeReference
            ? GetTypeFromReference(reader, (TypeReferenceHandle)reference.ResolutionScope, rawTypeKind) + "+" + name
            : Qualify(reader.GetString(reference.Namespace), name);
    }

    /// <summary>
    /// The specification's blob is decoded through this provider again, so "List`1" with Int32
    /// gives "System.Collections.Generic.List`1[System.Int32]".
    /// </summary>
    public string GetTypeFromSpecification(MetadataReader reader, object? genericContext, TypeSpecificationHandle handle, byte rawTypeKind) =>
        reader.GetTypeSpecification(handle).DecodeSignature(this, genericContext);

    public string GetSZArrayType(string elementType) => elementType + "[]";

    /// <summary>
    /// Rank 2 gives "[,]"; a rank-1 array that is not single-dimensional zero-based gives "[*]".
    /// Bounds and sizes are dropped.
    /// </summary>
    public string GetArrayType(string elementType, ArrayShape shape) =>
        elementType + (shape.Rank == 1 ? "[*]" : "[" + new string(',', shape.Rank - 1) + "]");

    public string GetByReferenceType(string elementType) => elementType + "&";

    public string GetPointerType(string elementType) => elementType + "*";

    public string GetPinnedType(string elementType) => elementType;

    public string GetGenericInstantiation(string genericType, ImmutableArray<string> typeArguments) =>
        genericType + "[" + string.Join(",", typeArguments) + "]";

    /// <summary>
    /// Generic parameters become index placeholders such as "!!0" or "!1", not parameter names.
    /// </summary>
    public string GetGenericMethodParameter(object? genericContext, int index) => "!!" + index;

    public string GetGenericTypeParameter(object? genericContext, int index) => "!" + index;

    public string GetFunctionPointerType(MethodSignature<string> signature) =>
        signature.ReturnType + "(" + string.Join(",", signature.ParameterTypes) + ")*";

    /// <summary>
    /// Custom modifiers are dropped, leaving only the plain type name.
    /// </summary>
    public string GetModifiedType(string modifier, string unmodifiedType, bool isRequired) => unmodifiedType;

    private static string Qualify(string @namespace, string name) =>
        @namespace.Length == 0 ? name : @namespace + "." + name;
}
