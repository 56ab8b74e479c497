/*
 * F8 PlcCommunicationLibrary against the PLC stand-in (stubs/PlcStandIn, started per test on a free
 * 127.0.0.1 port with its own folder): the write-to-device sequence (login, stop, upload, run,
 * state, application information, logout), then how the PLC's refusals reach the caller.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.Exceptions;

namespace Galtenix.Tests.Foundation;

/// <summary>
/// xUnit creates an instance per test and calls Dispose after it, so each test gets its own
/// PlcStandIn process, port and folder.
/// </summary>
public sealed class PlcCommunicationLibraryTests : IDisposable
{
    /// <summary>
    /// One limit, shared by the start-up wait, logins and the application-information request.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
    private readonly PLCCommunicationLibrary _plc = new();
    private readonly string _folder = Directory.CreateTempSubdirectory("galtenix-plc-").FullName;
    private readonly int _port = FreePort();
    private readonly Process _standIn;

    public PlcCommunicationLibraryTests()
    {
        var listening = new TaskCompletionSource();
        // Started from the build output, with the port, folder, credentials and target id that the
        // tests use below.
        _standIn = new Process
        {
            StartInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "..", "..", "out", "Stubs", "PlcStandIn", "PlcStandIn"),
                [_port.ToString(), "--dir", _folder, "--user", "admin", "--password", "secret", "--target-id", "T1"])
            {
                RedirectStandardOutput = true
            }
        };
        // Completes on the first output line that contains "listening". TrySetResult ignores any
        // later match.
        _standIn.OutputDataReceived += (_, e) => { if (e.Data?.Contains("listening") == true) listening.TrySetResult(); };
        _standIn.Start();
        // Output events are raised only after BeginOutputReadLine, which must follow Start.
        _standIn.BeginOutputReadLine();
        // Constructors cannot await, so this blocks. The test fails if the process has not started
        // listening within the limit.
        Assert.True(listening.Task.Wait(Timeout), "the PLC stand-in did not start");
    }

    [Fact]
    public async Task Project_IsWrittenToTheDevice_AndRuns()
    {
        // TargetID T1 matches the --target-id passed to the process, so the login is accepted.
        var session = await _plc.Login("admin", "secret", IPAddress.Loopback, _port, new DeviceInfo { TargetID = "T1" }, Timeout, default);
        await _plc.StopWithoutDebug(session, default);
        // 10,000 bytes counting 0..255 over and over; the cast keeps the low byte, so i = 300
        // gives 44.
        var application = Enumerable.Range(0, 10_000).Select(i => (byte)i).ToArray();
        // project.json holds the IDs that AskApplicationInformation is expected to return below.
        await session.PLCfiles.UploadFromData(
        [
            new UploadData { Filename = "app.bin", Data = application },
            new UploadData { Filename = "project.json", Data = Encoding.UTF8.GetBytes("""{"ProjectID":"5f0c","ProjectRevision":"3"}""") }
        ], new Progress<int>(), default);
        await _plc.RunWithoutDebug(session, default);

        Assert.True(await _plc.HasRunnedApplication(session, default));
        var info = await _plc.AskApplicationInformation(session, Timeout, default);
        Assert.Equal(("5f0c", "3"), (info.ProjectID, info.ProjectRevision));
        // The application downloads again with exactly the bytes that were uploaded.
        Assert.Equal(application, await session.PLCfiles.DownloadFile("app.bin", new Progress<int>(), default));
        await _plc.Logout(session, default);
    }

    [Fact]
    public async Task RefusalsOfThePlc_ReachTheCallerAsTheLibrarysExceptions()
    {
        // A wrong password is reported as WrongCredtionalException, and target id T2 against the
        // configured T1 as WrongTargetIDException.
        await Assert.ThrowsAsync<WrongCredtionalException>(() =>
            _plc.Login("admin", "wrong", IPAddress.Loopback, _port, new DeviceInfo(), Timeout, default));
        await Assert.ThrowsAsync<WrongTargetIDException>(() =>
            _plc.Login("admin", "secret", IPAddress.Loopback, _port, new DeviceInfo { TargetID = "T2" }, Timeout, default));

        // A DeviceInfo with no TargetID is accepted at login.
        var session = await _plc.Login("admin", "secret", IPAddress.Loopback, _port, new DeviceInfo(), Timeout, default);
        // This test's folder has no uploaded application, so the run command is refused.
        await Assert.ThrowsAsync<ExecuteCommandException>(() => _plc.RunWithoutDebug(session, default));
        await _plc.Logout(session, default);
        // Using a session after Logout is refused with WrongSessionException.
        await Assert.ThrowsAsync<WrongSessionException>(() => _plc.HasRunnedApplication(session, default));

        // The port comes from a fresh FreePort call, where no process listens, and the failed
        // connection is expected to surface as CommunicationTimeoutException.
        await Assert.ThrowsAsync<CommunicationTimeoutException>(() =>
            _plc.IsConnected(IPAddress.Loopback, FreePort(), Timeout, default));
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick an unused port. The listener is stopped at once, so only the
        // number is kept.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // The process is killed and awaited before the folder is deleted, so it no longer holds
        // files there.
        _standIn.Kill();
        _standIn.WaitForExit();
        _standIn.Dispose();
        Directory.Delete(_folder, true);
    }
}
