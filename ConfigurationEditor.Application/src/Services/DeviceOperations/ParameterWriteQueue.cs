/*
 * Declares the kinds of device operation and a record that pairs one with its work delegate and
 * cancellation token.
 */
using System.Threading.Channels;

namespace ConfigurationEditor.Application.Services.DeviceOperations;

internal record ExclusiveOperation(
    DeviceOperationType Type,
    Func<CancellationToken, Task> Execute,
    CancellationToken CancellationToken
);
