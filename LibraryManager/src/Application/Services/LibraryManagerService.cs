/*
 * Joins the registry and fort into the library state of the open project: every registry library
 * marked whether fort lists it as attached, and the attached ones (a library attached but missing
 * from the registry is shown by its name and version). Attaching or detaching asks fort, publishes
 * the outcome as an event and returns the new state. A failed load publishes
 * AttachedLibrariesLoadingFailedEvent.
 */
using LibraryManager.Application.Models;
using LibraryManager.Application.Models.Fort;

namespace LibraryManager.Application.Services;

internal sealed class LibraryManagerService(
    IFortService fortService,
    ILocalRegistryService localRegistryService,
    IEventBroadcastService eventBroadcastService) : ILibraryManagerService
{
    /// <summary>
    /// Fort is asked first, and the registry is read only when fort succeeds. A null error message
    /// becomes an empty string both in the published event and in the returned failure.
    /// </summary>
    public async Task<OperationResult<LibraryStateSnapshot>> LoadLibraryStateAsync(CancellationToken cancellationToken = default)
    {
        var metadata = await fortService.GetProjectMetadataAsync(cancellationToken);
        if (!metadata.IsSuccess)
        {
            // Attach and detach call this method after a successful change, so a reload that fails
            // then publishes this loading-failed event right after the completed event.
            await eventBroadcastService.BroadcastAttachedLibrariesLoadingFailedAsync(metadata.ErrorMessage ?? string.Empty);
            return OperationResult<LibraryStateSnapshot>.Failure(metadata.ErrorMessage ?? string.Empty);
        }

        var allLibraries = await localRegistryService.GetAllLibrariesAsync(cancellationToken);
        return OperationResult<LibraryStateSnapshot>.Success(Snapshot(allLibraries, metadata.Data));
    }

    public Task<List<LibraryPackage>> GetAllLibrariesAsync(CancellationToken cancellationToken = default) =>
        localRegistryService.GetAllLibrariesAsync(cancellationToken);

    public async Task<OperationResult<LibraryStateSnapshot>> AttachLibraryAsync(string libraryName, CancellationToken cancellationToken = default)
    {
        var result = await fortService.AttachLibraryAsync(libraryName, cancellationToken);
        if (!result.IsSuccess)
        {
            // The event falls back to the library name when fort gave no message, but the returned
            // failure falls back to an empty string.
            await eventBroadcastService.BroadcastLibraryAttachmentFailedAsync(result.ErrorMessage ?? libraryName);
            return OperationResult<LibraryStateSnapshot>.Failure(result.ErrorMessage ?? string.Empty);
        }

        await eventBroadcastService.BroadcastLibraryAttachmentCompletedAsync($"library {libraryName} attached");
        // The state is reloaded so the caller sees fort's own view after the change. If that
        // reload fails, this call returns a failure even though the attach itself went through.
        return await LoadLibraryStateAsync(cancellationToken);
    }

    public async Task<OperationResult<LibraryStateSnapshot>> DetachLibraryAsync(string libraryName, CancellationToken cancellationToken = default)
    {
        var result = await fortService.DetachLibraryAsync(libraryName, cancellationToken);
        if (!result.IsSuccess)
        {
            await eventBroadcastService.BroadcastLibraryDetachmentFailedAsync(result.ErrorMessage ?? libraryName);
            return OperationResult<LibraryStateSnapshot>.Failure(result.ErrorMessage ?? string.Empty);
        }

        await eventBroadcastService.BroadcastLibraryDetachmentCompletedAsync($"library {libraryName} detached");
        return await LoadLibraryStateAsync(cancellationToken);
    }

    /// <summary>
    /// Usable when the registry is there to attach libraries from.
    /// </summary>
    public bool IsAvailable() => localRegistryService.RegistryExists();

    private static LibraryStateSnapshot Snapshot(List<LibraryPackage> registry, PackageMetadata metadata)
    {
        // Names that differ only in case collapse to one entry, and the first one fort listed
        // wins. For example, "Json" then "json" gives the single key "Json", mapped to the first
        // record.
        var attached = metadata.Libraries
            .GroupBy(library => library.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        // Each registry record is copied with only IsConnected changed, so the registry's name
        // order is kept.
        var allLibraries = registry
            .Select(library => library with { IsConnected = attached.ContainsKey(library.Name) })
            .ToList();

        // An attached library found in the registry (ignoring case) keeps its registry data, but
        // fort's version wins unless fort gave none: registry 1.2 with fort 1.0 shows 1.0. A
        // library missing from the registry becomes a bare entry built from fort's name, version
        // and Standard flag.
        var connectedLibraries = attached.Values
            .Select(library => allLibraries.FirstOrDefault(known => string.Equals(known.Name, library.Name, StringComparison.OrdinalIgnoreCase)) is { } known
                ? known with { Version = library.Version ?? known.Version }
                : new LibraryPackage { Name = library.Name, Version = library.Version, IsStandardLibrary = library.Standard, IsConnected = true })
            .OrderBy(library => library.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return new LibraryStateSnapshot { AllLibraries = allLibraries, ConnectedLibraries = connectedLibraries };
    }
}
