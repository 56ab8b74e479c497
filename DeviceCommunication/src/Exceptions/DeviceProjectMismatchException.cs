/*
 * Public exception type that adds no message or data of its own.
 */
namespace DeviceCommunication.Exceptions
{
    public class DeviceProjectMismatchException : Exception
    {
        public DeviceProjectMismatchException(): base()
        {

        }
    }
}
