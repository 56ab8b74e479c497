/*
 * Writes a project's files to a device and reports one outcome on the request header's result
 * channel. The device sequence is login, stop any running application, upload, run without debug,
 * then logout, chained with Bind so the first failing step's error becomes the result; a failing
 * step after login still logs out.
 * WriteWithSettingCheck first checks the connection setting. If the setting is incomplete, it asks
 * for the settings through a ShowDeviceConnectionSettingViewCommand and returns without reporting.
 * The reply handler later either hands a WriteToDevice message back to the sending agent or
 * reports cancellation. Write skips the check.
 */
using System.Collections.Immutable;
using MessageBus;
using MessageBus.MessageHeaders;
using JalmenexGaltenix.Messages.Commands;
using DeviceCommunication.Messages.CommandResults;
using DeviceCommunication.Messages;
using JalmenexGaltenix.Messages;
using FunctionalProgramming;
using System.Runtime.InteropServices;
using PlcCommunicationLibrary.Public;
using AgentModel.Contract;
using DeviceCommunication.Properties;

namespace DeviceCommunication
{
    internal class WriteProjectToDeviceService : IWriteProjectToDeviceService
    {
        private readonly IMessageBus _messageBus;
        private readonly IRpcJsonCommunication _rpcJsonCommunication;
        private readonly IReturnAddress _returnAddress;

        public WriteProjectToDeviceService(IMessageBus messageBus,
            IRpcJsonCommunication rpcJsonCommunication,
            IReturnAddress returnAddress)
        {
            _messageBus = messageBus;
            _rpcJsonCommunication = rpcJsonCommunication;
            _returnAddress = returnAddress;
        }

        /// <summary>
        /// Immutable command for one write. Data and FilesNames are paired by index, so FilesNames
        /// needs at least as many entries as Data. The token defaults to none.
        /// </summary>
        internal sealed class WriteFiles
        {
            internal DeviceSetting DeviceSetting { get; }
            internal ImmutableArray<ReadOnlyMemory<byte>> Data { get; }
            internal ImmutableArray<string> FilesNames { get; }
            internal ReturnAddressHeader<WriteProjectToDeviceResult> Header { get; }
            internal IAgent Sender { get; }
            internal CancellationToken CancellationToken { get; }

            internal WriteFiles(
                DeviceSetting deviceSetting,
                ImmutableArray<ReadOnlyMemory<byte>> data,
                ImmutableArray<string> filesNames,
                ReturnAddressHeader<WriteProjectToDeviceResult> header,
                IAgent sender,
                CancellationToken cancellationToken = default)
            {
                Header = header;
                DeviceSetting = deviceSetting;
                Sender = sender;
                CancellationToken = cancellationToken;
                Data = data;
                FilesNames = filesNames;
            }
        }

        public Task WriteWithSettingCheck(WriteProjectToDeviceService.WriteFiles command)
        {
            var result = WriteWithSettingCheckAsync(command);
            // Ok sends success. ToBeContinued sends nothing, because the result will come from the
            // dialog reply handler or the follow-up write. Any failure is reported through
            // HandleException.
            return result.Match(
                result => result == WriteToDeviceStatus.Ok ? command.Header.ResultChannel.Send(WriteProjectToDeviceResult.AsSuccessfully()) : Task.CompletedTask,
                async exception => await HandleException(exception, command.Header));
        }

        public Task Write(WriteProjectToDeviceService.WriteFiles command)
        {
            var result = WriteToDeviceBySettings(command);
            // Write has no ToBeContinued case, so any successful Result is reported as success.
            return result.Match(
                _ => command.Header.ResultChannel.Send(WriteProjectToDeviceResult.AsSuccessfully()),
                async exception => await HandleException(exception, command.Header));
        }

        private async Task<Result<WriteToDeviceStatus>> WriteWithSettingCheckAsync(WriteProjectToDeviceService.WriteFiles command)
        {
            // A token that is already cancelled yields a failed Result before any dialog or device
            // call; later cancellation is left to the calls that take the token.
            if (command.CancellationToken.IsCancellationRequested)
            {
                return new OperationCanceledException();
            }

            if (IsDeviceSettingIncomplete(command.DeviceSetting))
            {
                // The single-message channel routes the dialog's reply to
                // HandleShowDeviceConnectionSettingViewResult. That handler closes over the
                // original header, sender, names and data, so the write can be retried without
                // this method's state.
                var deviceConnectionViewHeader = _returnAddress.CreateHeader<ShowDeviceConnectionSettingViewResult>(
                    _returnAddress.CreateSingleMessageChannel<ShowDeviceConnectionSettingViewResult>(result => HandleShowDeviceConnectionSettingViewResult(result, command.Header, command.Sender, command.FilesNames, command.Data)));
                // The dialog is prefilled with the current, incomplete values.
                await _messageBus.Send(new ShowDeviceConnectionSettingViewCommand(command.DeviceSetting.User, command.DeviceSetting.Password,
                    command.DeviceSetting.IpAddress, command.DeviceSetting.Port, deviceConnectionViewHeader));
                return WriteToDeviceStatus.ToBeContinued;
            }

            var result = await WriteToDeviceBySettings(command);
            // Maps the Unit success to Ok and leaves failures unchanged.
            return result.Map(_ => WriteToDeviceStatus.Ok);
        }

        private Task<Result<Unit>> WriteToDeviceBySettings(WriteProjectToDeviceService.WriteFiles command)
        {
            return _rpcJsonCommunication.Login(command.DeviceSetting, command.CancellationToken)
                    .Bind(session =>
                        _rpcJsonCommunication.IsApplicationRunning(session, command.CancellationToken)
                            .Bind(async isRunning =>
                            {
                                // The stop runs only when an application is running; otherwise the
                                // step succeeds with Unit, so the chain continues either way.
                                if (isRunning)
                                {
                                    var stopResult = await _rpcJsonCommunication.StopApplication(session, command.CancellationToken);
                                    return stopResult;
                                }
                                return Unit.Default;
                            })
                                .Bind(_ => _rpcJsonCommunication.UploadFromData(session, ImmutableCollectionsMarshal.AsImmutableArray(command.Data
                                    .Select((data, i) => new UploadData { Filename = command.FilesNames[i], Data = data })
                                    .ToArray()), new Progress<int>(), command.CancellationToken))
                            .Bind(_ => _rpcJsonCommunication.RunApplicationWithoutDebug(session, command.CancellationToken))
                            .OnFailure(_ => _rpcJsonCommunication.Logout(session, CancellationToken.None))
                            .Bind(_ => _rpcJsonCommunication.Logout(session, command.CancellationToken)));
        }

        /// <summary>
        /// Sends the exception as a failure result on the request's channel.
        /// </summary>
        private static Task HandleException(Exception exception, ReturnAddressHeader<WriteProjectToDeviceResult> header)
        {
            return header.ResultChannel.Send(WriteProjectToDeviceResult.AsFailure(exception));
        }

        private static Task HandleShowDeviceConnectionSettingViewResult(ShowDeviceConnectionSettingViewResult result,
               ReturnAddressHeader<WriteProjectToDeviceResult> header,
               IAgent sender,
               ImmutableArray<string> fileNames,
               ImmutableArray<ReadOnlyMemory<byte>> data)
        {
            // Rebuilds a full setting from the dialog reply; Where turns it into None when any
            // field is still unset.
            var setting = Prelude.Some(new DeviceSetting(result.User, result.Password, result.IpAddress, result.Port, result.TargetId, result.TargetVersion, result.Modification));

            return setting.Where(setting => !setting.IsNotAllSet())
                .Match(
                    async (setting) =>
                    {
                        // The setting update is awaited before the write request goes to the same
                        // agent. The write keeps the original header, so its result reaches the
                        // first requester.
                        await sender.Send(new UpdateDeviceSetting(setting));
                        await sender.Send(new WriteToDevice(header, fileNames, data));
                    },
                    async () =>
                    {
                        // An incomplete reply ends the request with a WriteToDeviceCancelled
                        // failure instead of a retry.
                        await header.ResultChannel.Send(WriteProjectToDeviceResult.AsFailure(new InvalidOperationException(Resources.WriteToDeviceCancelled)));
                    });
        }

        private static bool IsDeviceSettingIncomplete(DeviceSetting setting)
        {
            return setting.IsNotAllSet();
        }
    }
}
