/*
 * The session's hot-reload access. No hot-reload call is made by the library's users yet, so it
 * has no members.
 */
namespace PlcCommunicationLibrary.Public.ServiceHotReload;

public interface IHotReloadService
{
}
