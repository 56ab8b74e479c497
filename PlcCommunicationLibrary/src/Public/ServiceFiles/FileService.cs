/*
 * The session's file service: each call goes to the file service of the session's connection and
 * throws WrongSessionException when the session has none (as DebugService does).
 */
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Domain.FileService;
using PlcCommunicationLibrary.Public.Exceptions;

namespace PlcCommunicationLibrary.Public.ServiceFiles;

internal sealed class FileService(PlcCommunicationSession session) : IFilesService
{
    public Task UploadFromFile(string filename, IProgress<int> progress, CancellationToken cancellation) =>
        Files.UploadFromFile(filename, progress, cancellation);

    public Task<byte[]> DownloadFile(string filename, IProgress<int> progress, CancellationToken cancellation) =>
        Files.DownloadFile(filename, progress, cancellation);

    public Task UploadFromData(IReadOnlyCollection<UploadData> uploadContent, IProgress<int> progress, CancellationToken cancellation) =>
        Files.UploadFromData(uploadContent, progress, cancellation);

    private IBaseFilesService Files =>
        session?.BasePLCCommunicationSession?.BaseFileService ?? throw new WrongSessionException();
}
