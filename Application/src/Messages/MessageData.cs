/*
 * Describes a message box by its content, buttons, icon and optional header; the header stays null
 * when omitted, which is why it is nullable.
 */
namespace Application.Messages
{
    public sealed class MessageData
    {
        public MessageData(string content, MessageBoxButtons buttons, MessageBoxImages image, string? header = null)
        {
            Header = header;
            Content = content;
            Buttons = buttons;
            Image = image;
        }

        public string? Header { get; }

        public string Content { get; }

        public MessageBoxButtons Buttons { get; }

        public MessageBoxImages Image { get; }
    }
}
