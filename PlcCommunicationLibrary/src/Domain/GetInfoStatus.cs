/*
 * Holds a device's model, version, host name, application status and modification as plain
 * strings.
 */
namespace PlcCommunicationLibrary.Domain;

internal sealed class GetInfoStatus
{
    public string model { get; set; }
    public string version { get; set; }
    public string hostname{ get; set; }
    public string application_status { get; set; }
    public string modification { get; set; }
}
