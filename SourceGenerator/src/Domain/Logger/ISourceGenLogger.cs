/*
 * Implementers that skip the Message overload get only its text forwarded to Log(string).
 */
namespace SourceGenerator.Domain.Logger;
public interface ISourceGenLogger
{
	void Log(string message);
	void Log(string message, Exception exception);
	void Log(Message message)
	{
		Log("NEED YOGI implementation:" + message.Text);
	}
}
