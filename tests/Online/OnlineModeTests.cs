/*
 * Exploratory.
 */
using Galtenix.Tests.Plugins;

namespace Galtenix.Tests.Online;

public sealed class OnlineModeTests
{
    [Fact]
    public Task B1_Explore() => Headless.Run(async () =>
    {
        await using var host = new OnlineHost();
        await host.Start();
        var result = await host.Enable();
        Assert.False(result.IsFailure, result.ErrorData?.Message);
        var tab = await host.Open(host.Main);
        await Task.Delay(5000);
        Assert.True(await host.Disable());
    });
}
