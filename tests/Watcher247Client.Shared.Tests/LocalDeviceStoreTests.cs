/*
 * Tests LocalDeviceStore against the real config path on this machine. The constructor keeps the
 * file's bytes, and Dispose either puts them back or deletes a file the test created. Without
 * that, running these tests would overwrite or erase a saved device config.
 */
namespace Watcher247Client.Shared.Tests;

public sealed class LocalDeviceStoreTests : IDisposable
{
    private readonly string _path = LocalDeviceStore.GetConfigPath();
    private readonly byte[]? _before;

    public LocalDeviceStoreTests()
        => _before = File.Exists(_path) ? File.ReadAllBytes(_path) : null;

    public void Dispose()
    {
        if (_before != null)
        {
            File.WriteAllBytes(_path, _before);
        }
        else if (File.Exists(_path))
        {
            File.Delete(_path);
        }
    }

    [Fact]
    public void SaveThenLoad_GivesBackTheConfig()
    {
        var saved = new LocalDeviceConfig
        {
            ApiBaseUrl = "http://localhost:5247/v1",
            DeviceToken = "token-1",
            PhoneNumber = "+966500000001",
            DeviceName = "office-pc",
            ActivatedAtUtc = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc)
        };

        LocalDeviceStore.Save(saved);
        var loaded = LocalDeviceStore.Load();

        // Assert.Equivalent compares property by property. Every field, including the UTC
        // activation time, must therefore survive the save and load unchanged.
        Assert.Equivalent(saved, loaded);
        Assert.True(loaded.IsActivated);
    }

    [Fact]
    public void MissingOrCorruptFile_LoadsAFreshConfig()
    {
        if (File.Exists(_path))
        {
            File.Delete(_path);
        }
        Assert.Equivalent(new LocalDeviceConfig(), LocalDeviceStore.Load());

        // The config directory may not exist yet, and WriteAllText needs it. Loading the corrupt
        // text must then give a fresh config instead of throwing.
        Directory.CreateDirectory(LocalDeviceStore.GetConfigDirectory());
        File.WriteAllText(_path, "{ not json");
        var loaded = LocalDeviceStore.Load();

        Assert.Equivalent(new LocalDeviceConfig(), loaded);
        Assert.False(loaded.IsActivated);
    }
}
