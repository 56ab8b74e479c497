/*
 * F7 SourceGenerator: a target package (a zip the test writes: a CPU, a task with an interval
 * channel, a program) is loaded and the sources of a project with one task and one program are
 * generated and written. Then the rules: existing files are kept unless overwriting, template tags
 * (conditions, defines, warnings, stop, leftover tags), component sections, channel values
 * (default, range), the package checks (duplicated ids, repeated channels, missing entries) and the
 * checks of the defines and the project tree.
 */
using System.IO.Compression;
using System.Text;
using SourceGenerator;
using SourceGenerator.Domain.Logger;
using SourceGenerator.Infrastructure;
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;

namespace Galtenix.Tests.SourceGenerator;

/// <summary>
/// Each test writes the target package described by Package into its own temporary folder, zips it,
/// loads it into a fresh SourceGeneratorLibrary, and generates into the out folder beneath it.
/// </summary>
public sealed class SourceGeneratorTests : IDisposable
{
    /// <summary>
    /// There are three component kinds. The cpu accepts TASK, and the task accepts POU. The task
    /// has one parameter channel, interval, with default 10 and max 1000, and the cpu has one
    /// output channel, led. A section value of the form "common.tpl|banner" takes the banner
    /// section from templates/common.tpl.
    /// </summary>
    private const string Description = """
        {
          "Metadata": { "Id": "T1", "MinimalFirmwareVersion": "1.2.0345" },
          "Components": [
            { "Id": "cpu", "Name": "Cpu", "DisplayName": "CPU", "Group": "PLC", "Editor": "standard_editor.plugin",
              "Connectors": [ { "Id": "tasks", "Type": "var", "DisplayName": "Tasks", "Accepts": [ "TASK" ] } ],
              "IOConfiguration": [ { "Id": 0, "Type": "INT", "Mode": "Q", "ChannelData": [ { "Id": 0, "Name": "led" } ] } ],
              "Sections": { "init": "init", "banner": "common.tpl|banner" },
              "Files": [ { "SourceFilename": "components/cpu.tpl", "TypeOfSource": "TEMPLATE" },
                         { "SourceFilename": "components/cpu.st", "TypeOfSource": "ST_SOURCE", "FilenameForInstance": "" } ] },
            { "Id": "task", "Name": "task", "DisplayName": "Task", "Group": "TASK", "Editor": "task_editor.plugin",
              "Connectors": [ { "Id": "programs", "Type": "var", "DisplayName": "Programs", "Accepts": [ "POU" ] } ],
              "IOConfiguration": [ { "Id": 0, "Type": "UDINT", "Mode": "P",
                                     "ChannelData": [ { "Id": 0, "Name": "interval", "defaultValue": 10, "max": 1000 } ] } ],
              "Sections": { "task_decl": "task_decl" },
              "Files": [ { "SourceFilename": "components/task.tpl", "TypeOfSource": "TEMPLATE" },
                         { "SourceFilename": "components/task.st", "TypeOfSource": "ST_SOURCE", "FilenameForInstance": "" } ] },
            { "Id": "program", "Name": "program", "DisplayName": "Program", "Group": "POU", "Editor": "programm_editor.plugin",
              "Sections": { "prog_call": "prog_call" },
              "Files": [ { "SourceFilename": "components/program.tpl", "TypeOfSource": "TEMPLATE" } ] }
          ]
        }
        """;

    private readonly string _folder = Directory.CreateTempSubdirectory("galtenix-srcgen-").FullName;
    private readonly Logger _logger = new();

    /// <summary>
    /// Package is a per-instance property, so a test can replace an entry before its first Load
    /// without affecting other tests.
    /// </summary>
    private Dictionary<string, string> Package { get; } = new()
    {
        ["hljtarget.json"] = Description,
        ["components/cpu.tpl"] = "<init>led_init(%value(0)%);</init>",
        ["components/cpu.st"] = "{%banner%}\nCONFIGURATION %instance_name%\n{%task_decl%}\nEND_CONFIGURATION",
        ["components/task.tpl"] = "<task_decl>TASK %instance_name% (INTERVAL := T#%value(0)%ms);</task_decl>",
        ["components/task.st"] = "{%prog_call@Lprogramm%}",
        ["components/program.tpl"] = "<prog_call>PROGRAM %instance_name% WITH %task_name%;</prog_call>",
        ["templates/common.tpl"] = "{#define %VENDOR% ACME}\n<banner>(* %target_ID% by %VENDOR% *)</banner>",
        ["sources/main.c"] = "const long fw = %MinimalFirmwareVersionInt%;\nvoid init(void) { {%init%} }",
        ["bin/logo.bin"] = "LOGO",
    };

    [Fact]
    public async Task TargetPackage_IsLoaded_AndTheSourcesOfATaskAndItsProgramAreWritten()
    {
        var generator = await Load();

        generator.MakeAndSaveSources(Project(), Defines(), Output, OverwriteFiles: true);

        // Tracing the example: the banner gets target_ID T1 and the VENDOR define ACME from
        // common.tpl, and the task's section fills in interval 20, giving "T#20ms".
        Assert.Equal("(* T1 by ACME *)\nCONFIGURATION Plc1\nTASK MainTask (INTERVAL := T#20ms);\nEND_CONFIGURATION", Read("code/components/Plc1.st"));
        // A program under a task is written to a file named after the task, inside a folder named
        // after the cpu instance, and %task_name% resolves to MainTask.
        Assert.Equal("PROGRAM PLC_PRG WITH MainTask;", Read("code/components/Plc1/MainTask.st"));
        // The firmware version "1.2.0345" becomes the integer 1020345. The led channel has no
        // value, so the init section gives led_init(0).
        Assert.Equal("const long fw = 1020345;\nvoid init(void) { led_init(0); }", Read("main.c"));
        // Binary package files are copied as they are.
        Assert.Equal("LOGO", Read("generated/binarys/logo.bin"));
    }

    [Fact]
    public async Task WrittenSources_KeepAnExistingFile_UnlessOverwriting()
    {
        var generator = await Load();
        Directory.CreateDirectory(Output);
        await File.WriteAllTextAsync(Path.Combine(Output, "main.c"), "edited");

        generator.MakeAndSaveSources(Project(), Defines(), Output, OverwriteFiles: false);
        // Without overwriting, the edited main.c is kept, but files that do not exist yet are
        // still written.
        Assert.Equal(("edited", true), (Read("main.c"), File.Exists(Path.Combine(Output, "code/components/Plc1.st"))));

        generator.MakeAndSaveSources(Project(), Defines(), Output, OverwriteFiles: true);
        Assert.StartsWith("const long fw", Read("main.c"));
    }

    [Fact]
    public async Task TemplateTags_ChooseBranchesByTheDefines_AndReportWarnings()
    {
        // With the defines given by Defines(), project_ID is defined, project_rev is r1 and not
        // r2, debug is undefined, and 1020345 is at least 1000000. The warning tag adds no text.
        Package["sources/main.c"] = "{#ifdef project_ID#}id{#else#}no id{#endif#} {#ifeq %project_rev%,r2#}r2{#else#}not r2{#endif#} "
            + "{#ifndef debug#}release{#endif#} {#ifge %MinimalFirmwareVersionInt%,1000000#}new fw{#endif#}{#warning 7,check wiring#}";

        var sources = await Generate();

        Assert.Equal("id not r2 release new fw", sources["main.c"]);
        var warning = Assert.Single(_logger.Messages);
        Assert.Equal((7, "check wiring", Severity.Warning), (warning.Code, warning.Text, warning.Severity));
    }

    [Theory]
    [InlineData("before {#stop#} after", typeof(FoundStopTagException))]
    [InlineData("int x = %not_defined%;", typeof(SourceGeneratorException))]
    public async Task TemplateTags_StopTheGeneration_AtAStopTagOrATagLeftUnreplaced(string source, Type refusal)
    {
        Package["sources/main.c"] = source;

        // The exception type must match exactly; a subtype would fail the assertion.
        Assert.IsType(refusal, await Record.ExceptionAsync(() => Generate()));
    }

    [Fact]
    public async Task ComponentSections_AMalformedOneIsSkipped_AndAComponentWithoutSectionsIsRefused()
    {
        Package["hljtarget.json"] = Description.Replace("common.tpl|banner", "common.tpl|banner|extra");
        // The three-part section is skipped rather than failing the run, so the CONFIGURATION line
        // is still written as the second line.
        Assert.Equal("CONFIGURATION Plc1", (await Generate())["code/components/Plc1.st"].Split('\n')[1]);
        Assert.Contains(_logger.Lines, line => line.Contains("malformed section banner"));

        // Deleting the program's Sections line makes the whole package unusable.
        Package["hljtarget.json"] = Description.Replace("\"Sections\": { \"prog_call\": \"prog_call\" },", "");
        await Assert.ThrowsAsync<WrongTargetException>(() => Generate());
    }

    [Fact]
    public async Task Channel_TakesItsDefaultValue_AndRefusesAValueOutOfItsRange()
    {
        // No channel property, so the default 10 applies. 5000 is above the max of 1000, and the
        // refusal names that value.
        Assert.Contains("T#10ms", (await Generate(Project(interval: null)))["code/components/Plc1.st"]);

        var refusal = await Assert.ThrowsAsync<SourceGeneratorException>(() => Generate(Project(interval: "5000")));
        Assert.Contains("5000", refusal.Message);
    }

    [Fact]
    public async Task ByteCodes_OfAComponentsChannel_AreWrittenWhereAGlobalSectionOfItAsksForThem()
    {
        Package["templates/common.tpl"] = Package["templates/common.tpl"].Replace(" *)</banner>", " %bytecode(*).value(0)% *)</banner>");

        // The bytecode tag expands to a value starting with 16#, and only that prefix is checked.
        Assert.StartsWith("(* T1 by ACME 16#", (await Generate())["code/components/Plc1.st"]);
    }

    /// <summary>
    /// The four cases are: the program's id changed to cpu; a second led channel with the same id
    /// 0; a template file name that is not in the zip; and Metadata with no Id.
    /// </summary>
    [Theory]
    [InlineData("\"Id\": \"program\", \"Name\"", "\"Id\": \"cpu\", \"Name\"", typeof(TargetExceptionDuplicatedID))]
    [InlineData("{ \"Id\": 0, \"Name\": \"led\" }", "{ \"Id\": 0, \"Name\": \"led\" }, { \"Id\": 0, \"Name\": \"lamp\" }", typeof(SourceGeneratorException))]
    [InlineData("components/program.tpl", "components/missing.tpl", typeof(WrongTargetException))]
    [InlineData("\"Id\": \"T1\"", "\"Name\": \"T1\"", typeof(WrongTargetException))]
    public async Task TargetPackage_IsRefused_ForADuplicatedId_ARepeatedChannel_AMissingFile_OrNoTargetId(string find, string replace, Type refusal)
    {
        Package["hljtarget.json"] = Description.Replace(find, replace);

        // Every case is refused while the package loads, before any generation.
        Assert.IsType(refusal, await Record.ExceptionAsync(Load));
    }

    [Fact]
    public async Task Generation_IsRefused_ForWrongDefines_AndForAProjectTreeTheTargetCannotTake()
    {
        var generator = await Load();
        var program = new ProjectNodeProgram { Id = "program", InstanceName = "PLC_PRG", FileName = "plc_prg.st" };
        var cpu = new ProjectNodeStandart { Id = "cpu", InstanceName = "Plc1" };
        ProjectNodeTask TaskNamed(string name) => new() { Id = "task", InstanceName = name, Nodes = [program] };
        // ToList enumerates the generated sources inside Assert.Throws, so any refusal raised
        // while the sequence is being enumerated is caught there. Each case must raise
        // SourceGeneratorException with the given text.
        void Refused(string expected, ProjectNodeContainer[] project, params (string, string?)[] defines)
            => Assert.Contains(expected, Assert.Throws<SourceGeneratorException>(() => generator.MakeSources(project, Defines(defines)).ToList()).Message);

        // A null value removes that define, so the second case has no project_rev at all. A
        // 37-character project_ID is refused as the wrong length.
        Refused("does not match the loaded target", Project(), [("target_ID", "T2")]);
        Refused("'project_rev' must be defined", Project(), [("project_rev", null)]);
        Refused("wrong length", Project(), [("project_ID", new string('x', 37))]);
        // One program under two tasks, a task named system_task, and a program placed directly
        // beside the cpu are each refused.
        Refused("called from several tasks", [cpu, TaskNamed("Fast"), TaskNamed("Slow")], []);
        Refused("is reserved", [cpu, TaskNamed("system_task")], []);
        Refused("cannot be linked", [cpu, program], []);
    }

    private string Output => Path.Combine(_folder, "out");

    private string Read(string name) => File.ReadAllText(Path.Combine(Output, name));

    /// <summary>
    /// A fresh Load each time picks up the test's edits to Package. Each source is decoded as UTF-8
    /// and keyed by its output name.
    /// </summary>
    private async Task<Dictionary<string, string>> Generate(ProjectNodeContainer[]? project = null)
        => (await Load()).MakeSources(project ?? Project(), Defines()).ToDictionary(x => x.Name, x => Encoding.UTF8.GetString(x.Source));

    private async Task<ISourceGeneratorLibrary> Load()
    {
        var source = Path.Combine(_folder, "package");
        foreach (var (name, text) in Package)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(source, name))!);
            await File.WriteAllTextAsync(Path.Combine(source, name), text);
        }

        var zip = Path.Combine(_folder, "target.zip");
        // ZipFile.CreateFromDirectory throws if the target file exists, so an earlier zip from the
        // same test is removed first.
        File.Delete(zip);
        ZipFile.CreateFromDirectory(source, zip);
        // Entry names are relative to the package folder, so they match the Package keys. The
        // folder is deleted because only the zip is needed.
        Directory.Delete(source, true);
        ISourceGeneratorLibrary generator = new SourceGeneratorLibrary(_logger);
        await generator.SetCurrentDeviceTarget(zip);
        return generator;
    }

    /// <summary>
    /// An interval of null leaves the task without channel properties, which lets the package
    /// default apply.
    /// </summary>
    private static ProjectNodeContainer[] Project(string? interval = "20") =>
    [
        new ProjectNodeStandart { Id = "cpu", InstanceName = "Plc1" },
        new ProjectNodeTask
        {
            Id = "task", InstanceName = "MainTask",
            Properties = interval is null ? [] : [new ChannelProperty { Id = 0, Value = interval }],
            Nodes = [new ProjectNodeProgram { Id = "program", InstanceName = "PLC_PRG", FileName = "plc_prg.st" }]
        }
    ];

    /// <summary>
    /// Each change overrides or adds a define, and a null value removes the key. dest_path points
    /// at the same out folder that MakeAndSaveSources writes to.
    /// </summary>
    private IEnumerable<EnvironmentDefine> Defines(params (string Key, string? Value)[] changes)
    {
        var defines = new Dictionary<string, string?>
        {
            ["target_version"] = "1.0", ["target_ID"] = "T1", ["project_ID"] = "P1", ["project_rev"] = "r1",
            ["dest_path"] = Output
        };
        foreach (var (key, value) in changes)
            if (value is null) defines.Remove(key); else defines[key] = value;
        return defines.Select(x => new EnvironmentDefine { Key = x.Key, Value = x.Value });
    }

    /// <summary>
    /// Plain lines and structured messages go to separate lists, and each list is locked while an
    /// entry is added.
    /// </summary>
    private sealed class Logger : ISourceGenLogger
    {
        public List<string> Lines { get; } = [];
        public List<Message> Messages { get; } = [];
        public void Log(string message) { lock (Lines) Lines.Add(message); }
        public void Log(string message, Exception exception) => Log(message + exception.Message);
        public void Log(Message message) { lock (Messages) Messages.Add(message); }
    }

    /// <summary>
    /// This removes the zip and all generated output together with the temporary folder.
    /// </summary>
    public void Dispose() => Directory.Delete(_folder, true);
}
