/*
 * The project the application on the PLC was built from: its id (a lowercase GUID text) and its
 * revision, compared by the caller with the open project.
 */
namespace PlcCommunicationLibrary.Public;

public interface IApplicationInformation
{
    string? ProjectID { get; }
    string? ProjectRevision { get; }
}
