/*
 * Checks only the format of the display version: two dot-separated numbers.
 */
namespace Watcher247Client.Shared.Tests;

public sealed class AppVersionTests
{
    [Fact]
    public void DisplayVersion_IsEntryAssemblyMajorDotMinor()
        => Assert.Matches(@"^\d+\.\d+$", AppVersion.GetDisplayVersion());
}
