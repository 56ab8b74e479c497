/*
 * A15 and A14 through 002's endpoint as the program joins it: DeviceCommunication.CompositionRoot
 * bound in a kernel as "DeviceCommunicationContext" beside the MessageBroker, a spy endpoint as
 * "JalmenexGaltenix" (the shell) receiving the events and the dialog command, and the PLC stand-in
 * (stubs/PlcStandIn) on a free 127.0.0.1 port. Polling reports the device connected, then lost when
 * the stand-in dies, and stop is answered; the project's files are written to the device, with the
 * settings asked for in the dialog when polling never gave them. Then the rules: a device that
 * never answers, wrong credentials and a dialog closed without settings.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;
using AgentModel;
using AgentModel.Contract;
using DeviceCommunication.Messages.CommandResults;
using DeviceCommunication.Messages.Commands;
using DeviceCommunication.Messages.Events;
using JalmenexGaltenix.Messages;
using JalmenexGaltenix.Messages.Commands;
using LanguageServerProxy.Messages;
using MessageBus;
using Ninject;
using PlcCommunicationLibrary.Public.Exceptions;

namespace Galtenix.Tests.Device;

/// <summary>
/// Each test builds a Ninject kernel in which a MessageBroker serves as the bus, sitting beside
/// agents for errors, logs and language-server messages, the DeviceCommunication root and the Shell
/// endpoint. Tests then send polling and write commands through that bus. StartDevice launches the
/// PlcStandIn process on a port that FreePort found free, serving _folder with the user admin and
/// the password secret, and waits for its "listening" output. Shell queues device events for Next
/// and answers the settings dialog with Settings. Ask and Write wait up to 15 seconds for one
/// reply, and Dispose stops polling, ends the process, deletes the folder and requires that no
/// errors were recorded.
/// </summary>
public sealed class DeviceCommunicationTests : IDisposable
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
    private readonly string _folder = Directory.CreateTempSubdirectory("galtenix-device-").FullName;
    private readonly int _port = FreePort();
    private readonly Shell _shell = new();
    private readonly List<Exception> _errors = [];
    private readonly ReturnAddress _returnAddress = new("Tests");
    private readonly IMessageBus _bus;
    private Process? _device;

    public DeviceCommunicationTests()
    {
        var kernel = new StandardKernel();
        kernel.Bind<IMessageBus, MessageBroker>().To<MessageBroker>().InSingletonScope();
        // The agent adds errors from its own thread, so the list is locked here and in Dispose.
        kernel.Bind<IAgent<Exception>>().ToConstant(Agent.Start<Exception>("errors", e => { lock (_errors) _errors.Add(e); return Task.CompletedTask; }));
        kernel.Bind<IAgent<LogMessage>>().ToConstant(Agent.Start<LogMessage>("log", _ => Task.CompletedTask));
        kernel.Bind<IReturnAddress>().ToConstant(new ReturnAddress("DeviceCommunication"));
        kernel.Bind<IAgent<ILanguageServerMessage>>().ToConstant(Agent.Start<ILanguageServerMessage>("language server", _ => Task.CompletedTask));
        kernel.Bind<IMessageEndPoint>().To<DeviceCommunication.CompositionRoot>().InSingletonScope().Named("DeviceCommunicationContext");
        kernel.Bind<IMessageEndPoint>().ToConstant(_shell).Named("JalmenexGaltenix");
        // The bus is resolved only after every binding exists.
        _bus = kernel.Get<IMessageBus>();
    }

    [Fact]
    public async Task Polling_ReportsTheDeviceConnected_ThenLostWhenItDies_AndStopIsAnswered()
    {
        StartDevice();

        await _bus.Send(Polling("admin", "secret"));
        Assert.Equal("StandInModel", (await _shell.Next<DeviceConnectedEvent>()).DeviceModel);
        // Killing the process stops its answers; the lost event carries the port as text.
        _device!.Kill();
        Assert.Equal(_port.ToString(), (await _shell.Next<DeviceConnectionLostEvent>()).Port);

        // The reply itself is the check, since Ask throws if none arrives within Timeout.
        await Ask<StopDevicePollingResult>(header => new StopDevicePollingCommand(header));
    }

    [Fact]
    public async Task Project_IsWrittenToTheDevice_WithTheSettingsOfThePolling()
    {
        StartDevice();
        await _bus.Send(Polling("admin", "secret"));
        await _shell.Next<DeviceConnectedEvent>();

        // Polling already supplied the settings, so this write does not ask for them.
        Assert.Null(await Write());

        // The written a.txt appears in the files subfolder of the folder that the process serves.
        Assert.Equal("first file", await File.ReadAllTextAsync(Path.Combine(_folder, "files", "a.txt")));
    }

    [Fact]
    public async Task Write_WithIncompleteSettings_AsksForThemInTheDialog_AndWritesWithTheConfirmedOnes()
    {
        StartDevice();
        // These settings are used only when the dialog is asked for.
        _shell.Settings = new ShowDeviceConnectionSettingViewResult { User = "admin", Password = "secret", IpAddress = "127.0.0.1", Port = _port.ToString() };

        Assert.Null(await Write());

        // Without earlier polling, the dialog is asked with an empty address and port.
        Assert.Equal(("", ""), (_shell.Asked!.IpAddress, _shell.Asked.Port));
        Assert.Equal("first file", await File.ReadAllTextAsync(Path.Combine(_folder, "files", "a.txt")));
    }

    [Fact]
    public async Task Polling_OfADeviceThatNeverAnswers_ReportsThatItCouldNotStart()
    {
        // StartDevice is not called, so nothing listens on _port.
        await _bus.Send(Polling("admin", "secret"));

        await _shell.Next<StartPollingFailedEvent>();
    }

    [Fact]
    public async Task Write_IsRefused_ForADialogClosedWithoutSettings_AndForWrongCredentials()
    {
        StartDevice();
        _shell.Settings = new ShowDeviceConnectionSettingViewResult { User = "admin" };
        // A dialog result that carries only a user ends the write with an
        // InvalidOperationException.
        Assert.IsType<InvalidOperationException>(await Write());

        _shell.Settings = new ShowDeviceConnectionSettingViewResult { User = "admin", Password = "wrong", IpAddress = "127.0.0.1", Port = _port.ToString() };
        Assert.IsType<WrongCredtionalException>(await Write());
        // After both refusals, no file has been written.
        Assert.False(Directory.Exists(Path.Combine(_folder, "files")) && Directory.EnumerateFiles(Path.Combine(_folder, "files")).Any());
    }

    private StartDevicePollingCommand Polling(string login, string password)
        => new() { Login = login, Password = password, IpAddress = "127.0.0.1", Port = _port.ToString() };

    /// <summary>Writes two files; gives the exception of a failed write, null on success.</summary>
    private async Task<Exception?> Write()
    {
        // Payloads and file names are paired by position.
        var result = await Ask<WriteProjectToDeviceResult>(header => new WriteProjectToDeviceCommand(header,
            [Encoding.UTF8.GetBytes("first file"), Encoding.UTF8.GetBytes("""{"ProjectID":"5f0c"}""")], ["a.txt", "project.json"]));
        Exception? failure = null;
        // Handle runs the first delegate on success and the second, with the exception, on
        // failure.
        await result.Handle(() => Task.CompletedTask, e => { failure = e; return Task.CompletedTask; });
        return failure;
    }

    private async Task<T> Ask<T>(Func<MessageBus.MessageHeaders.ReturnAddressHeader<T>, Message> command) where T : Message
    {
        var reply = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        await _bus.Send(command(_returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<T>(r => { reply.TrySetResult(r); return Task.CompletedTask; }))));
        return await reply.Task.WaitAsync(Timeout);
    }

    private void StartDevice()
    {
        var listening = new TaskCompletionSource();
        _device = new Process
        {
            StartInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "..", "..", "out", "Stubs", "PlcStandIn", "PlcStandIn"),
                [_port.ToString(), "--dir", _folder, "--user", "admin", "--password", "secret", "--model", "StandInModel"])
            {
                RedirectStandardOutput = true
            }
        };
        // Standard output is watched line by line; the first line that contains "listening"
        // releases the wait.
        _device.OutputDataReceived += (_, e) => { if (e.Data?.Contains("listening") == true) listening.TrySetResult(); };
        _device.Start();
        _device.BeginOutputReadLine();
        // A blocking wait that fails the test if the process has not started listening within
        // Timeout.
        Assert.True(listening.Task.Wait(Timeout), "the PLC stand-in did not start");
    }

    private static int FreePort()
    {
        // Port 0 lets the system choose a free loopback port, which is read back before the
        // listener stops.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // Ends the polling loop of this test's endpoint before its device goes.
        Ask<StopDevicePollingResult>(header => new StopDevicePollingCommand(header)).Wait(Timeout);
        // The process is killed only while it is still running, and it must exit before it is
        // disposed.
        if (_device is { HasExited: false }) _device.Kill();
        _device?.WaitForExit();
        _device?.Dispose();
        Directory.Delete(_folder, true);
        // Any error reported during the test fails it here.
        lock (_errors) Assert.Empty(_errors);
    }

    /// <summary>The shell's endpoint: keeps the device events and answers the settings dialog.</summary>
    private sealed class Shell : MessageEndPoint
    {
        /// <summary>
        /// The channel is unbounded, so events are queued even when no Next call is waiting.
        /// </summary>
        private readonly Channel<Event> _events = Channel.CreateUnbounded<Event>();

        public Shell()
        {
            RegisterEventHandler<DeviceConnectedEvent>(Keep);
            RegisterEventHandler<DeviceConnectionLostEvent>(Keep);
            RegisterEventHandler<StartPollingFailedEvent>(Keep);
            RegisterCommandHandler<ShowDeviceConnectionSettingViewCommand>(command =>
            {
                // The command is recorded so that tests can check what the dialog was asked with.
                Asked = command;
                return command.Header.ResultChannel.Send(Settings);
            });
        }

        public ShowDeviceConnectionSettingViewResult Settings { get; set; } = new();

        public ShowDeviceConnectionSettingViewCommand? Asked { get; private set; }

        /// <summary>
        /// Events of other types are read and dropped; the token cancels the read after Timeout
        /// with an OperationCanceledException.
        /// </summary>
        public async Task<T> Next<T>() where T : Event
        {
            using var timeout = new CancellationTokenSource(Timeout);
            while (true)
                if (await _events.Reader.ReadAsync(timeout.Token) is T found) return found;
        }

        private Task Keep(Event @event) => _events.Writer.WriteAsync(@event).AsTask();

        /// <summary>
        /// An error in a handler becomes a faulted task.
        /// </summary>
        public override Task UnhandledError(Exception exception) => Task.FromException(exception);
    }
}
