namespace SelvoNor.Helpers;

/// <summary>
/// The running app's version (major.minor.build of the assembly), as the update checks, reports and
/// request headers give it.
/// </summary>
public static class AppVersion
{
    public static string Current { get; } = Read();

    private static string Read()
    {
        var version = typeof(AppVersion).Assembly.GetName().Version;
        return version is null ? "0.0.0" : $"{version.Major}.{version.Minor}.{Math.Max(0, version.Build)}";
    }
}
