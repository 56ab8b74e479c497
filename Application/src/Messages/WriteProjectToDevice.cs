/*
 * Empty marker message asking for the project to be written to the device.
 */
namespace Application.Messages
{
    public class WriteProjectToDevice
    {
    }
}
