/*
 * Shows a message box (text, buttons, mark of MessageData) and gives back the answer: true for OK
 * or Yes, false for No, null for Cancel or a closed box.
 */
using Application.Messages;

namespace JalmenexGaltenix.Infrastructure.Details;

public interface IShowMessage
{
    Task<bool?> Show(MessageData message);
}

public sealed class ShowMessage : IShowMessage
{
    public Task<bool?> Show(MessageData message) => Dialogs.ShowMessage(message);
}
