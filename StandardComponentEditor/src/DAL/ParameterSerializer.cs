/*
 * Writes a component file (its folder is made when missing) and reads it back: indented UTF-8 JSON
 * of ComponentFile, property names read without case. A failure goes to the error agent and then
 * to the message's OnFailure.
 */
using System.Text.Json;
using AgentModel;
using AgentModel.Contract;
using StandardComponentEditor.Application;

namespace StandardComponentEditor.DAL;

internal sealed class ParameterSerializer : BaseAgent
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, PropertyNameCaseInsensitive = true };

    private readonly IAgent<Exception> _errorHandler;

    public ParameterSerializer(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        RegisterHandler<WriteComponentFile>(Handle);
        RegisterHandler<ReadComponentFile>(Handle);
    }

    private async Task Handle(WriteComponentFile c)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(c.FileName))!);
            await File.WriteAllTextAsync(c.FileName, JsonSerializer.Serialize(c.Content, JsonOptions));
        }
        catch (Exception exception)
        {
            await _errorHandler.Send(exception);
            await c.OnFailure(exception);
            return;
        }

        await c.OnWritten();
    }

    private async Task Handle(ReadComponentFile c)
    {
        ComponentFile content;
        try
        {
            content = JsonSerializer.Deserialize<ComponentFile>(await File.ReadAllTextAsync(c.FileName), JsonOptions)
                      ?? throw new JsonException($"{c.FileName} is empty.");
        }
        catch (Exception exception)
        {
            await _errorHandler.Send(exception);
            await c.OnFailure(exception);
            return;
        }

        await c.OnRead(content);
    }
}
