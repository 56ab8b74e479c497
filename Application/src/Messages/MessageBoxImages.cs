/*
 * Icons that a message box can show: info or warning.
 */
namespace Application.Messages;

public enum MessageBoxImages
{
    Info,
    Warning
}
