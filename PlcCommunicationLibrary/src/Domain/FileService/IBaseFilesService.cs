/*
 * The file calls of a connection to the PLC (see BaseFilesService).
 */
namespace PlcCommunicationLibrary.Domain.FileService;

internal interface IBaseFilesService
{
    Task UploadFromFile(string filename, IProgress<int> progress, CancellationToken cancellation);
    Task<byte[]> DownloadFile(string filename, IProgress<int> progress, CancellationToken cancellation);
    Task UploadFromData(IReadOnlyCollection<Public.UploadData> uploadContent, IProgress<int> progress, CancellationToken cancellation);
}
