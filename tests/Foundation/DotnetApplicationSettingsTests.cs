/*
 * F4 DotnetApplicationSettings: a setting saved through one provider is read back, raw and parsed,
 * by a provider built later on the same file; then the error paths of the builder and of LoadAs.
 */
using DotnetApplicationSettings;

namespace Galtenix.Tests.Foundation;

public class DotnetApplicationSettingsTests
{
    [Fact]
    public async Task SavedSetting_IsLoadedBack_FromTheFile()
    {
        // Each test works in its own temporary folder, which is deleted in finally even when an
        // assertion fails.
        var folder = Directory.CreateTempSubdirectory("galtenix-settings-").FullName;
        try
        {
            // The user subfolder does not exist yet, so saving is expected to create it.
            var file = Path.Combine(folder, "user", "settings.json");
            var errors = new List<Exception>();
            // The provider that saves is discarded. The read below goes through a second provider
            // built on the same file, so it only passes if the value was written to disk.
            await new SettingsProviderBuilder(errors.Add).AddJsonFile(file).Build().Save("DontAskRemove", "True");

            var provider = new SettingsProviderBuilder(errors.Add).AddJsonFile(file).Build();
            Assert.Equal("True", await provider.Load("DontAskRemove"));
            // The stored text "True" is expected to parse as a bool.
            Assert.True(await provider.LoadAs<bool>("DontAskRemove", null));
            Assert.Empty(errors);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public async Task LoadAs_GivesNull_ForAMissingOrUnparsableValue()
    {
        var folder = Directory.CreateTempSubdirectory("galtenix-settings-").FullName;
        try
        {
            var provider = new SettingsProviderBuilder(_ => { }).AddJsonFile(Path.Combine(folder, "settings.json")).Build();
            await provider.Save("Port", "eighty");

            // "eighty" cannot be parsed as an int, and a missing key has no value. Both give null
            // rather than throwing.
            Assert.Null(await provider.LoadAs<int>("Port", null));
            Assert.Null(await provider.LoadAs<int>("Missing", null));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void Builder_ReportsAFileItCannotCreate_AndRefusesToBuildWithoutAFile()
    {
        var errors = new List<Exception>();
        // GetTempFileName creates a real file. Using it as a folder makes the settings path
        // impossible to create, and the builder is expected to report exactly one error through
        // the callback instead of throwing.
        var blocker = Path.GetTempFileName();
        try
        {
            new SettingsProviderBuilder(errors.Add).AddJsonFile(Path.Combine(blocker, "settings.json"));
            Assert.Single(errors);
            // A builder with no file added throws from Build.
            Assert.Throws<InvalidOperationException>(() => new SettingsProviderBuilder(errors.Add).Build());
        }
        finally
        {
            File.Delete(blocker);
        }
    }
}
