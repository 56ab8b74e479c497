/*
 * The project's device components: kept in the shared memory storage under their component ids
 * (the very instances the device services work on) and stored as JSON files at the aggregate's
 * file path (<component path>/Configurator/<name>.json). Save keeps the aggregate in memory and
 * writes its file; Load reads a file into a new aggregate named after the file and placed in its
 * folder; ForceReload refills the instance in memory from its file, so the device service that
 * holds it sees the reloaded data. Devices still waiting in memory storage to be added (no
 * component id yet) are not project components and are left out of GetAll.
 */
using System.Collections.Immutable;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using ConfigurationEditor.Application.Contracts;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Infrastructure;

internal class Repository(IMemoryStorage memoryStorage, IFileStorage fileStorage) : IRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public void Save(IAggregate model)
    {
        memoryStorage.Save(model.ComponentUId, model);
        SaveToFile(model);
    }

    public void SaveToFile(IAggregate model)
    {
        fileStorage.Save(JsonSerializer.Serialize(DeviceFile.From(model), JsonOptions), model.GetFilePath()[0]);
    }

    /// <summary>
    /// Null for an id that is not in memory.
    /// </summary>
    public IAggregate Get(Guid id) => memoryStorage.Exists(id) ? memoryStorage.Load(id) : null!;

    public IEnumerable<IAggregate> GetAll() => memoryStorage.GetAll().Where(a => a.ComponentUId != Guid.Empty);

    public IAggregate LoadFromFile(Guid id, ImmutableArray<string> filePath)
    {
        var path = filePath[0];
        var file = JsonSerializer.Deserialize<DeviceFile>(fileStorage.Load(path), JsonOptions)
                   ?? throw new InvalidDataException(ExceptionMessages.FileIsEmpty);

        var aggregate = new DeviceAggregate(id, Path.GetFileNameWithoutExtension(path),
            Path.GetDirectoryName(path) ?? string.Empty, typeof(DeviceController));
        file.ApplyTo(aggregate);
        return aggregate;
    }

    public void Load(Guid id, ImmutableArray<string> filePath)
    {
        memoryStorage.Save(id, LoadFromFile(id, filePath));
    }

    public void ForceReload(Guid id)
    {
        var current = Get(id) ?? throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, id));
        var loaded = (DeviceAggregate)LoadFromFile(id, current.GetFilePath());

        if (current is DeviceAggregate device)
        {
            device.FillFromAggregate(loaded);
            device.IncompleteData = loaded.IncompleteData;
        }
        else
        {
            memoryStorage.Save(id, loaded);
        }
    }

    public void Delete(Guid id) => memoryStorage.Delete(id);

    public void Reset() => memoryStorage.Reset();

    public void DeleteFromFile(Guid id)
    {
        if (Get(id) is not { } aggregate)
            return;

        foreach (var path in aggregate.GetFilePath())
            fileStorage.Delete(path);
    }

    public bool Exists(Guid id) => memoryStorage.Exists(id);

    /// <summary>
    /// The content of a device component file: the device data of the aggregate. Its name and
    /// folder are those of the file.
    /// </summary>
    private sealed class DeviceFile
    {
        public string Name { get; set; } = string.Empty;
        public string FirmwareVersion { get; set; } = string.Empty;
        public string FactoryNumber { get; set; } = string.Empty;
        public bool HasPassword { get; set; }
        public string Id { get; set; } = string.Empty;
        public DeviceAlgorithm Algorithm { get; set; } = new();
        public DeviceParameters Parameters { get; set; } = new();
        public ConnectionType ConnectionType { get; set; }
        public string IpAddress { get; set; } = string.Empty;
        public int Port { get; set; }
        public string SerialPort { get; set; } = string.Empty;
        public int Baud { get; set; }
        public byte Parity { get; set; }
        public int DataBit { get; set; }
        public int StopBit { get; set; }
        public int SlaveId { get; set; }
        public bool IncompleteData { get; set; }

        public static DeviceFile From(IAggregate aggregate)
        {
            if (aggregate is not DeviceAggregate device)
                throw new NotSupportedException($"{aggregate.GetType().Name} has no file form");

            return new DeviceFile
            {
                Name = device.Name,
                FirmwareVersion = device.FirmwareVersion,
                FactoryNumber = device.FactoryNumber,
                HasPassword = device.HasPassword,
                Id = device.Id,
                Algorithm = device.Algorithm,
                Parameters = device.Parameters,
                ConnectionType = device.ConnectionType,
                IpAddress = device.IpAddress,
                Port = device.Port,
                SerialPort = device.SerialPort,
                Baud = device.Baud,
                Parity = device.Parity,
                DataBit = device.DataBit,
                StopBit = device.StopBit,
                SlaveId = device.SlaveId,
                IncompleteData = device.IncompleteData
            };
        }

        public void ApplyTo(DeviceAggregate device)
        {
            device.Name = Name;
            device.FirmwareVersion = FirmwareVersion;
            device.FactoryNumber = FactoryNumber;
            device.HasPassword = HasPassword;
            device.Id = Id;
            device.Algorithm = Algorithm;
            device.Parameters = Parameters;
            device.ConnectionType = ConnectionType;
            device.IpAddress = IpAddress;
            device.Port = Port;
            device.SerialPort = SerialPort;
            device.Baud = Baud;
            device.Parity = Parity;
            device.DataBit = DataBit;
            device.StopBit = StopBit;
            device.SlaveId = SlaveId;
            device.IncompleteData = IncompleteData;
        }
    }
}
