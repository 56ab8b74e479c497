/*
 * Files on the PLC through a session: upload a local file, upload named byte blocks from memory,
 * download a file's bytes. Progress is reported in percent.
 */
namespace PlcCommunicationLibrary.Public.ServiceFiles;

public interface IFilesService
{
    Task UploadFromFile(string filename, IProgress<int> progress, CancellationToken cancellation);
    Task<byte[]> DownloadFile(string filename, IProgress<int> progress, CancellationToken cancellation);
    Task UploadFromData(IReadOnlyCollection<UploadData> uploadContent, IProgress<int> progress, CancellationToken cancellation);
}
