/*
 * Empty query asking the document dock for all unsaved tabs.
 */
namespace Application.Messages.DocumentDock
{
    public class GetAllUnsavedTabs
    {
    }
}
