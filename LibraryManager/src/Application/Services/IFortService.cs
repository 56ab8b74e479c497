/*
 * Reads a project's package metadata and attaches or detaches a library by name. Each call is
 * asynchronous, can be cancelled, and returns an OperationResult.
 */
using LibraryManager.Application.Models;
using LibraryManager.Application.Models.Fort;
using System.Threading;
using System.Threading.Tasks;

namespace LibraryManager.Application.Services
{
    internal interface IFortService
    {
        /// <summary>
        /// Only this call returns a payload, the PackageMetadata, inside its result. Attach and
        /// detach return a plain OperationResult.
        /// </summary>
        Task<OperationResult<PackageMetadata>> GetProjectMetadataAsync(
            CancellationToken cancellationToken = default);
        Task<OperationResult> AttachLibraryAsync(
            string libraryName,
            CancellationToken cancellationToken = default);
        Task<OperationResult> DetachLibraryAsync(
            string libraryName,
            CancellationToken cancellationToken = default);
    }
}
