/*
 * Stateless message to close every open document; one shared instance is created lazily and then
 * reused.
 */
using System;

namespace Application.Messages
{
    public sealed class CloseAllDocuments
    {
        private static readonly Lazy<CloseAllDocuments> _lazy
            = new(() => new CloseAllDocuments());

        public static CloseAllDocuments Instance => _lazy.Value;

        private CloseAllDocuments()
        {
        }
    }
}
