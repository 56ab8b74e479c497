/*
 * Discovers devices either over TCP port 502 or over a serial port, and adds each one it finds to
 * the shared device cache so that later configuration reads can look it up by IP address or port
 * name. Each single-target search runs the blocking wrapper call on the thread pool and races it
 * against the cancellation token. Cancelling therefore ends the wait but not the call itself. The
 * range search runs up to 32 probes at once; they push results through a bounded channel, which
 * the caller reads as an async stream. A wrapper result of 0 counts as a found device, and any
 * other code adds nothing.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using AgentModel.Contract;
using ConfigurationEditor.Application.DeviceCache;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.Application.Services;

public class FindDevicesService : IFindDevicesService
{
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ICsDevWrapper _csDevWrapper;
    /// <summary>
    /// Shared with GetDeviceConfigService, which finds its device structs here, so a device must be
    /// added before its configuration can be read.
    /// </summary>
    private readonly IDeviceStructsCache _deviceStructsCache;

    public FindDevicesService(
        IAgent<LogMessage> logAgent,
        ICsDevWrapper csDevWrapper,
        IDeviceStructsCache deviceStructsCache)
    {
        _logAgent = logAgent;
        _csDevWrapper = csDevWrapper;
        _deviceStructsCache = deviceStructsCache;
    }

    /// <summary>
    /// Returns one device when the wrapper reports 0. It returns an empty list for any other code
    /// and for any exception other than cancellation.
    /// </summary>
    public async Task<IReadOnlyList<DeviceInfo>> FindTcpDeviceAsync(string ipAddress, CancellationToken cancellationToken = default)
    {
        var devices = new List<DeviceInfo>();

        try
        {
            // Checked first so that an already-cancelled token throws before any thread-pool work
            // starts.
            cancellationToken.ThrowIfCancellationRequested();

            var findTask = Task.Run(() =>
            {
                var result = _csDevWrapper.FindDeviceTcp(ipAddress, 502, out var tcpParam);
                return (result, tcpParam);
            });

            // This delay never ends on its own and completes only when the token is cancelled, so
            // WhenAny shows which happened first. The search task is not told to stop and keeps
            // running in the background.
            var cancellationTask = Task.Delay(Timeout.Infinite, cancellationToken);
            var completedTask = await Task.WhenAny(findTask, cancellationTask);

            if (completedTask == cancellationTask)
            {
                throw new OperationCanceledException(cancellationToken);
            }

            // Awaiting the finished task again unwraps its tuple and rethrows any exception from
            // the wrapper call, which the general catch then turns into an empty list.
            var (result, tcpParam) = await findTask;

            if (result == 0)
            {
                _deviceStructsCache.AddTcpDevice(tcpParam);

                devices.Add(DeviceInfo.FromNative(tcpParam));
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is passed on to the caller instead of being turned into an empty result
            // like other errors.
            throw;
        }
        catch (Exception)
        {
        }

        return devices;
    }

    /// <summary>
    /// Same race-and-cache flow as FindTcpDeviceAsync, but it probes a serial port with fixed
    /// settings: 115200 baud, 8 data bits, 1 stop bit and device address 1.
    /// </summary>
    public async Task<IReadOnlyList<DeviceInfo>> FindUsbDeviceAsync(string comPort, CancellationToken cancellationToken = default)
    {
        var devices = new List<DeviceInfo>();

        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            var findTask = Task.Run(() =>
            {
                const int baudRate = 115200;
                const int dataBits = 8;
                const int stopBits = 1;
                const int parity = 0;
                const int address = 1;

                var result = _csDevWrapper.FindDeviceRtu(comPort, baudRate, parity, dataBits, stopBits, address, out var rtuParam);
                return (result, rtuParam);
            });

            var cancellationTask = Task.Delay(Timeout.Infinite, cancellationToken);
            var completedTask = await Task.WhenAny(findTask, cancellationTask);

            if (completedTask == cancellationTask)
            {
                throw new OperationCanceledException(cancellationToken);
            }

            var (result, rtuParam) = await findTask;

            if (result == 0)
            {
                _deviceStructsCache.AddRtuDevice(rtuParam);

                devices.Add(DeviceInfo.FromNative(rtuParam));
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
        }

        return devices;
    }

    public IReadOnlyList<ComPortInfo> GetAvailableJalmenexUsbDevices()
    {
        // Passes straight through to the wrapper; nothing is cached or filtered here.
        return _csDevWrapper.GetAvailableJalmenexUsbDevices();
    }

    /// <summary>
    /// Devices come out in the order their probes succeed, not in address order, because probes run
    /// at the same time. If either address fails to parse, the sequence is empty.
    /// </summary>
    public async IAsyncEnumerable<DeviceInfo> FindTcpDevicesInRangeAsync(
        string ipAddressStart,
        string ipAddressEnd,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        Exception? error = null;

        if (!IPAddress.TryParse(ipAddressStart, out var start) || !IPAddress.TryParse(ipAddressEnd, out var end))
        {
            yield break;
        }

        var ipRange = IpAddressEnumerator.Enumerate(start, end);

        // With capacity 256 and Wait mode, probes pause on write when the consumer falls behind
        // instead of buffering without limit. Many probes write, but only the loop below reads.
        var channel = Channel.CreateBounded<DeviceInfo>(new BoundedChannelOptions(capacity: 256)
        {
            FullMode = BoundedChannelFullMode.Wait,
            SingleReader = true,
            SingleWriter = false
        });

        // Started with CancellationToken.None so the producer always runs and always reaches its
        // finally block; cancellation reaches it through the ParallelOptions token.
        var producerTask = Task.Run(async () =>
        {
            try
            {
                // At most 32 addresses are probed at once, and each probe blocks a pool thread
                // inside the synchronous wrapper call.
                await Parallel.ForEachAsync(ipRange,
                    new ParallelOptions
                    {
                        CancellationToken = cancellationToken,
                        MaxDegreeOfParallelism = 32
                    },
                    async (ip, ct) =>
                    {
                        var result = _csDevWrapper.FindDeviceTcp(ip.ToString(), 502, out var tcpDev);
                        if (result == 0)
                        {
                            _deviceStructsCache.AddTcpDevice(tcpDev);

                            var deviceInfo = DeviceInfo.FromNative(tcpDev);
                            await channel.Writer.WriteAsync(deviceInfo, ct);
                        }
                    });
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                // Completing the writer in every case lets ReadAllAsync below finish; without it
                // the consumer loop would wait forever after the last probe.
                channel.Writer.Complete(error);
            }
        }, CancellationToken.None);

        await foreach (var dev in channel.Reader.ReadAllAsync(cancellationToken))
        {
            yield return dev;
        }

        // Awaited after the reader drains so that a cancellation thrown by the producer reaches
        // the caller.
        await producerTask;
    }
}
