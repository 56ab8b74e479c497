/*
 * The hot-reload calls of a connection to the PLC. None is made yet, so it has no members.
 */
namespace PlcCommunicationLibrary.Domain.HotReload;

internal interface IBaseHotReloadService
{
}
