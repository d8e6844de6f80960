using System.Runtime.CompilerServices;

namespace BrowserPro.Tests;

/// <summary>
/// Points the program's application-data folder at a fresh temporary folder before any test
/// touches AppPaths, so that no test reads or writes the user's own data.
/// </summary>
internal static class TestEnvironment
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "BrowserProTests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Initialize()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
    }
}
