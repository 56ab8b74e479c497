/*
 * Empty reply: a successful write returns nothing that the client reads.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class WriteValueResponse
{
}
