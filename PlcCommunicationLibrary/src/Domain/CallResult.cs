/*
 * Holds a method call reply's result payload and its error object.
 */
namespace PlcCommunicationLibrary.Domain;

internal sealed class CallResult
{
	public MethodCallStatus result { get; set; }

	public ErrorOfCall error { get; set; }
}
