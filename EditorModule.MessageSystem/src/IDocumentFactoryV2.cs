/*
 * A document factory that builds the tab of one component: the host's document dock calls
 * CreateDocument with the component's id when the component's tab is to be opened.
 */
namespace EditorModule.MessageSystem;

public interface IDocumentFactoryV2 : IDocumentFactory
{
    Task<TabDocument> CreateDocument(Guid componentUId);
}
