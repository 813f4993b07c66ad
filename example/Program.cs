// Example: runs the library's jobs against a monitoring API, such as the stand-in in stubs/.
// dotnet run --project example -- <apiBaseUrl> [activationCode]
using Watcher247Client.Shared;

// Accepts one or two arguments: the API base URL and, optionally, an activation code. Any other
// count prints the usage line and exits with code 2, which keeps it apart from the 1 used for API
// errors below.
if (args.Length is < 1 or > 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <apiBaseUrl> [activationCode]");
    return 2;
}

// The base URL from the command line replaces the saved one, while the saved token is kept. On a
// missing or unreadable file, Load gives an empty config, as the store's tests check, so the
// client then starts without a token.
var config = LocalDeviceStore.Load();
config.ApiBaseUrl = args[0];
using var api = new ApiClient(config.ApiBaseUrl, config.DeviceToken);
try
{
    // The new token is written to disk before any further call. If a later request fails, the
    // device still stays activated in the saved config.
    if (args.Length == 2)
    {
        var activated = await api.ActivateAsync(args[1]);
        config.DeviceToken = activated.DeviceToken;
        config.PhoneNumber = activated.PhoneNumber;
        config.ActivatedAtUtc = activated.ActivatedAtUtc;
        LocalDeviceStore.Save(config);
        // The client was built with the token loaded earlier, possibly none. Without this switch,
        // the settings request below would still carry that old token.
        api.SetDeviceToken(config.DeviceToken);
        Console.WriteLine($"activate: {activated.CustomerDisplayName}, {activated.PhoneNumber}, plan {activated.PlanCode}, at {activated.ActivatedAtUtc:u}");
    }

    var settings = await api.GetSettingsAsync();
    Console.WriteLine($"settings: '{settings.DeviceName}' plan {settings.PlanCode}, {settings.Usage.Messages.Today}/{settings.Limits.Messages.Daily} messages and {settings.Usage.Calls.Today}/{settings.Limits.Calls.Daily} calls today");

    // Sends back the flags just read unchanged, so that the only setting that changes is the
    // device name, which becomes this machine's name.
    settings = await api.SaveSettingsAsync(new SaveSettingsRequest
    {
        DeviceName = Environment.MachineName,
        NotifyOnMessage = settings.NotifyOnMessage,
        NotifyOnCall = settings.NotifyOnCall,
        NotifyOnDiskRam = settings.NotifyOnDiskRam,
        NotifyOnIpChange = settings.NotifyOnIpChange
    });
    config.DeviceName = settings.DeviceName;
    LocalDeviceStore.Save(config);
    Console.WriteLine($"save settings: device name '{settings.DeviceName}'");

    // Disk figures come from the drive that holds the config directory. With 40 GB free of 200 GB,
    // DiskFreePercent is 100 × 40e9 / 200e9 = 20 and DiskFreeGb is 40e9 / 1e9 = 40.
    var drive = new DriveInfo(LocalDeviceStore.GetConfigDirectory());
    // GetGCMemoryInfo reports on the last collection, so one is forced first to get current
    // figures. MemoryLoadBytes over TotalAvailableMemoryBytes then gives the memory load as a
    // percent.
    GC.Collect();
    var memory = GC.GetGCMemoryInfo();
    using var http = new HttpClient();
    // TickCount64 counts milliseconds since the system started, and the integer division drops the
    // remainder, so 90,500 ms is sent as 90 seconds.
    var heartbeat = await api.SendHeartbeatAsync(new HeartbeatRequest
    {
        DiskFreePercent = 100.0 * drive.AvailableFreeSpace / drive.TotalSize,
        DiskFreeGb = drive.AvailableFreeSpace / 1e9,
        RamUsedPercent = 100.0 * memory.MemoryLoadBytes / memory.TotalAvailableMemoryBytes,
        AgentVersion = AppVersion.GetDisplayVersion(),
        PublicIp = await PublicIpHelper.GetPublicIpAsync(http),
        SystemUptimeSeconds = Environment.TickCount64 / 1000,
        LastBootReason = LastBootReason.Unknown
    });
    Console.WriteLine($"heartbeat: ack {heartbeat.Ack}, server time {heartbeat.ServerTimeUtc:u}, settings changed {heartbeat.SettingsChanged}");

    var message = await api.TestMessageAsync();
    Console.WriteLine($"test message: sent {message.Sent}, {message.Message}");
    var call = await api.TestCallAsync();
    Console.WriteLine($"test call: sent {call.Sent}, {call.Message}");

    var version = await api.GetLatestClientVersionAsync();
    Console.WriteLine($"client version: {version.FileVersion}, {version.SizeBytes} bytes, sha256 {version.Sha256}");
    // The download goes to a new temporary file. The printed length is read back from disk, so it
    // can be compared by eye with SizeBytes from the version check above.
    var file = Path.GetTempFileName();
    await api.DownloadLatestClientAsync(file);
    Console.WriteLine($"download: {new FileInfo(file).Length} bytes to {file}");
    return 0;
}
catch (ApiException e)
{
    // Only ApiException is turned into exit code 1. Exceptions of any other type pass out of the
    // program uncaught.
    Console.Error.WriteLine($"{e.ErrorCode}: {e.Message}");
    return 1;
}
