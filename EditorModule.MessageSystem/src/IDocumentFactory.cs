/*
 * A plug-in's maker of one kind of document: DocumentUrn names that kind, the URN the project
 * stores for the components the documents show.
 */
using UniformResourceName;

namespace EditorModule.MessageSystem;

public interface IDocumentFactory
{
    Urn DocumentUrn { get; }
}
