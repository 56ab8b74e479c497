/*
 * Button sets that a message box can offer: Ok, YesNo or YesNoCancel.
 */
namespace Application.Messages;

public enum MessageBoxButtons
{
    Ok,
    YesNo,
    YesNoCancel
}
