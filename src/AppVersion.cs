using System.Reflection;

namespace Watcher247Client.Shared;

public static class AppVersion
{
    public static string GetDisplayVersion()
    {
        var version = Assembly.GetEntryAssembly()?.GetName().Version;
        return version is null ? "" : $"{version.Major}.{version.Minor}";
    }
}
