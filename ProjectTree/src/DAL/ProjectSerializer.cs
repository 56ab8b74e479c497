/*
 * Writes a project snapshot to its .galtenix file and reads it back. The file is indented UTF-8
 * JSON of ProjectSnapshot: ProjectUId, IdeVersion, Revision, Target {FileName, UId, Version},
 * Modification, Authors and Components, each {UniqueId, Kind (name), Name, InstanceName,
 * TargetComponentId, PluginUrn ("urn:..."), ParentUId, DeviceUId, FileNames (relative to the
 * project folder), ProgramLinks}. Property names are read without case. A failure goes to the
 * error agent and then to the message's OnFailure.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.FileSystem;
using UniformResourceName;

namespace ProjectTree.DAL;

internal sealed class ProjectSerializer : BaseAgent
{
    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter(), new UrnJsonConverter() }
    };

    private readonly IAgent<Exception> _errorHandler;
    private readonly IFileSystemManager _fileSystem;

    public ProjectSerializer(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IFileSystemManager fileSystem)
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _fileSystem = fileSystem;

        RegisterHandler<WriteProjectFile>(Handle);
        RegisterHandler<ReadProjectFile>(Handle);
    }

    public static string Serialize(ProjectSnapshot project) => JsonSerializer.Serialize(project, JsonOptions);

    public static ProjectSnapshot Deserialize(string json) =>
        JsonSerializer.Deserialize<ProjectSnapshot>(json, JsonOptions) ?? throw new JsonException("The project file is empty.");

    private async Task Handle(WriteProjectFile c)
    {
        var result = await Prelude.TryCatch(() => _fileSystem.WriteAllText(c.FileName, Serialize(c.Project)));
        await result.Match(_ => c.OnSuccess(Unit.Default), error => _errorHandler.Send(error).Then(c.OnFailure));
    }

    private async Task Handle(ReadProjectFile c)
    {
        var result = await Prelude.TryCatch(async () => Deserialize(await _fileSystem.ReadAllText(c.FileName)));
        await result.Match(c.OnSuccess, error => _errorHandler.Send(error).Then(c.OnFailure));
    }

    /// <summary>
    /// A URN as its text ("urn:nid:nss", "urn:nss" or "" for none).
    /// </summary>
    private sealed class UrnJsonConverter : JsonConverter<Urn>
    {
        public override Urn Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            Urn.TryParse(reader.GetString() ?? string.Empty, out var urn) ? urn : throw new JsonException($"\"{reader.GetString()}\" is not a URN.");

        public override void Write(Utf8JsonWriter writer, Urn value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToString());
    }
}
