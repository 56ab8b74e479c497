/*
 * Imports the tags of a configurator device into a slave device (ImportTagsCommand, forwarded by
 * the IDE with the device's tag map, JSON {"Parameters":[{"Type","Name","AccessRights","Optional",
 * "ModbusDesc":{"Addr","SizeBytes"}}]}): each tag becomes a variable of the component, except one
 * whose name the component already has (compared without case). A tag name that is no IEC
 * identifier (device names have spaces) is replaced by one made from its Modbus address
 * ("Tag_0x3000"); the type is the IEC type of the tag's kind and size (BOOL, REAL/LREAL,
 * SINT..LINT, TIME, STRING, otherwise USINT..ULINT). A component not loaded yet is loaded as its
 * tab would load it; the component's file is saved afterwards and its open tab shows the new list.
 */
using System.Collections.Immutable;
using System.Text.Json;
using System.Text.RegularExpressions;
using AgentModel.Contract;
using EditorModule.Messages.Commands;
using StandardComponentEditor.Application.Domain;
using StandardComponentEditor.Application.Domain.Variable;

namespace StandardComponentEditor.Application;

public sealed class ImportTagsService(
    IShowParametersInEditorService editors,
    [InjectAgent(InjectingAgentType.Repository)] IReplyAgent variables,
    IShowVariableNamesService showVariableNames,
    ISaveParametersService saveParameters)
{
    public async Task Handle(ImportTagsCommand c)
    {
        var componentUId = (await editors.Load(c.SlaveDeviceComponentUId)).UniqueId;
        var names = (await variables.Ask<ImmutableArray<Variable>>(new GetVariables(componentUId)))
            .Select(variable => variable.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var tags = string.IsNullOrWhiteSpace(c.TagMap) ? [] : JsonSerializer.Deserialize<TagMap>(c.TagMap)?.Parameters ?? [];
        foreach (var tag in tags)
        {
            var name = IecTypes.IsIdentifier(tag.Name) ? tag.Name : "Tag_" + Regex.Replace(tag.ModbusDesc.Addr, "[^A-Za-z0-9]", "_");
            if (names.Add(name))
                await variables.Send(new PutVariable(new Variable(componentUId, name, TypeOf(tag))));
        }

        await showVariableNames.Handle(new ShowVariableNames(componentUId));
        await saveParameters.Handle(new SaveParameters(componentUId));
    }

    private static string TypeOf(Tag tag) => (tag.Type, tag.ModbusDesc.SizeBytes) switch
    {
        ("BOOL", _) => "BOOL",
        ("FLOAT" or "FLOAT_FIXED_POINT", 8) => "LREAL",
        ("FLOAT" or "FLOAT_FIXED_POINT", _) => "REAL",
        ("SIGNED", 1) => "SINT",
        ("SIGNED", 2) => "INT",
        ("SIGNED", 8) => "LINT",
        ("SIGNED", _) => "DINT",
        ("TIME", _) => "TIME",
        ("STRING" or "STREAM", _) => "STRING",
        (_, 1) => "USINT",
        (_, 2) => "UINT",
        (_, 8) => "ULINT",
        _ => "UDINT"
    };

    private sealed class TagMap
    {
        public List<Tag> Parameters { get; init; } = [];
    }

    private sealed class Tag
    {
        public string Type { get; init; } = string.Empty;

        public string Name { get; init; } = string.Empty;

        public ModbusDescription ModbusDesc { get; init; } = new();
    }

    private sealed class ModbusDescription
    {
        public string Addr { get; init; } = string.Empty;

        public int SizeBytes { get; init; }
    }
}
