/*
 * Lists every IPv4 address from start to end, both included, counting up or down. Addresses become
 * big-endian 32-bit numbers so a range can be walked in integer steps.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ConfigurationEditor.Application.Helpers;

public static class IpAddressEnumerator
{
    private static uint IpToUInt(IPAddress ip)
    {
        var bytes = ip.GetAddressBytes();
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return BitConverter.ToUInt32(bytes, 0);
    }

    private static IPAddress UIntToIp(uint value)
    {
        var bytes = BitConverter.GetBytes(value);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return new IPAddress(bytes);
    }

    public static IEnumerable<IPAddress> Enumerate(IPAddress start, IPAddress end)
    {
        var startValue = IpToUInt(start);
        var endValue = IpToUInt(end);

        if (startValue <= endValue)
        {
            for (var i = startValue; i <= endValue; i++)
            {
                yield return UIntToIp(i);
                // Breaking here stops i++ from wrapping past uint.MaxValue when the range ends at
                // 255.255.255.255.
                if (i == endValue)
                    break;
            }
        }
        else
        {
            // Counts down, so .5 to .3 yields .5, .4, .3. The break below stops i-- from wrapping
            // below 0.
            for (var i = startValue; i >= endValue; i--)
            {
                yield return UIntToIp(i);
                if (i == endValue)
                    break;
            }
        }
    }
}
