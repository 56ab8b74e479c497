using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceFinding;

/// <summary>
/// Информация о найденном устройстве с возможностью загрузки его параметров
/// </summary>
/// <param name="Info">Информация об устройстве</param>
/// <param name="LoadParametersAsync">Функция для загрузки параметров устройства</param>
public readonly record struct DiscoveredDevice(
    DeviceInfo Info, 
    Func<CancellationToken, Task<DeviceParameters>> LoadParametersAsync);
