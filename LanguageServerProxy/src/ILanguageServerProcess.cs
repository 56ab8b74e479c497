/*
 * Separates starting the server from talking to it. Run binds a client agent and returns the
 * running process. On that process, SendMessage takes any message object with an optional
 * cancellation token, and Stop ends it.
 */
using System.IO.Pipes;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using AgentModel.Contract;
using LanguageServerGateway.Contract;
using LanguageServerProxy.Messages;
using System.Collections.Concurrent;
using AgentModel;
using System.Text.Json;
using LanguageServerProxy.Bus.Messages;
using System.Threading;
using System.Text.Encodings.Web;
using LanguageServerProxy.LanguageServerProtocol;
namespace LanguageServerProxy;

internal interface IRunLanguageServerProcess 
{
	internal ILanguageServerProcess Run(IAgent<ILanguageServerMessage> client);
}
internal interface ILanguageServerProcess 
{
	internal Task SendMessage<T>(T messageAsObject, CancellationToken token = default);
	internal Task Stop();
}
