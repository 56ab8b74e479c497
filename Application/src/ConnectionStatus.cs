/*
 * States of a device connection: not connected, started, failed or connected.
 */
namespace Application;

public enum ConnectionStatus
{
    NotConnected,
    ConnectionStarted,
    ConnectionFailed,
    Connected
}
