/*
 * Asks the server to fix values within a session, with Mode choosing how they are fixed.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;
/// <summary>
/// Unlike Overflow and SuspenseEvent, this enum has no string converter attribute, so the
/// serializer writes it in its configured default enum form.
/// </summary>
internal enum Mode
{
	Cycle,
	Force,
	Immediate
}
/*
The method creates fixed versions of variables in a session context.

When you set breakpoint at line, each time, when (and if) it's hit, you will see new variable values. This is normal 
evaluation, every time it's value reevaluated, at this moment variable cursor value set to this value. You can use it 
when you doesn't remember a previous value or memory is corrupted and you cannot see, what happens inside array or record.

But when you need to track value changes a program gets after the breakpoint, you better to fix some interesting variables 
and observe their data when they are changed.

In order to make this method work you need to call it before commands commands.continue and commands.next. It could not just 
watch anything, it's a part of debugger mechanism.
*/
internal class FixValuesParameters: SessionParameters
{
	[JsonInclude, JsonPropertyName("mode")]
	internal Mode? Mode{get;}
	/// <summary>
	/// A null mode is kept as null; it is not replaced by a default as in
	/// CommitTransactionParameters.
	/// </summary>
	internal FixValuesParameters(int sessionId, Mode? mode): base(sessionId)
	{
		Mode = mode;
	}
}
