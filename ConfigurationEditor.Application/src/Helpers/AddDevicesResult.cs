/*
 * Carries the outcome of adding devices, split into newly added ones and ones that already
 * existed.
 */
using System.Collections.Generic;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Helpers;

internal sealed record AddDevicesResult(IReadOnlyList<DeviceInfo> Added, IReadOnlyList<DeviceInfo> AlreadyExisted);
