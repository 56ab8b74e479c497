/*
 * Empty marker message asking the application to switch into online mode.
 */
namespace Application.Messages
{
    public sealed class EnableOnlineMode
    {
    }
}
