/*
 * Asks to close one document by id and carries a ForceClose flag; only this assembly can create
 * it.
 */
namespace Application.Messages.DocumentDock
{
    public sealed class CloseDocument
    {
        internal CloseDocument(string documentId, bool forceClose)
        {
            DocumentId = documentId;
            ForceClose = forceClose;
        }

        public string DocumentId { get; }

        public bool ForceClose { get; }
    }
}
