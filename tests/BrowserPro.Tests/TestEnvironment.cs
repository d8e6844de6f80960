namespace BrowserPro.Tests;

/// <summary>
/// The program keeps its data under XDG_CONFIG_HOME (Mono's application-data folder); the test
/// run must point it at a temporary folder (see the README), never at the user's own.
/// </summary>
internal static class TestEnvironment
{
    public static readonly string Root = Check(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"));

    private static string Check(string? folder)
    {
        if (string.IsNullOrEmpty(folder) || !Path.GetFullPath(folder).StartsWith(Path.GetFullPath(Path.GetTempPath())))
            throw new InvalidOperationException("Chạy test với XDG_CONFIG_HOME trỏ tới một thư mục tạm, ví dụ XDG_CONFIG_HOME=$(mktemp -d).");
        Directory.CreateDirectory(folder);
        return folder;
    }
}
