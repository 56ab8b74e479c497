/*
 * Writes log lines to the console, each prefixed with SrcGen and the local time in 12-hour form.
 * The Message overload adds code, severity, category and instance name.
 */
namespace SourceGenerator.Domain.Logger;
public sealed class ConsoleSourceGenLogger : ISourceGenLogger
{
	public void Log(string message)
	{
		Console.WriteLine("SrcGen(" + DateTime.Now.ToString("hh:mm:ss") + "):" + message);
	}
	public void Log(string message, Exception exception)
	{
		Console.WriteLine("SrcGen(" + DateTime.Now.ToString("hh:mm:ss") + "):" + message + " Exception:" + exception.ToString());
	}
	public void Log(Message message)
	{
		Console.WriteLine(string.Format("SrcGen({0}): MESSAGE(Code:{1},Ser:{2},Cat:{3},Source:{4})=>{5}",
			DateTime.Now.ToString("hh:mm:ss"),
			message.Code,
			message.Severity.ToString(),
			message.Category.ToString(),
			message.InstanceName,
			message.Text
			));
	}
}
