/*
 * The program's entry point: starts Avalonia on the platform found (with the Inter font and trace
 * logging) and hands the command line to the desktop lifetime, where App reads it.
 */
using Avalonia;

namespace CompositionRoot;

public static class Program
{
    [STAThread]
    public static void Main(string[] args) =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .StartWithClassicDesktopLifetime(args);
}
