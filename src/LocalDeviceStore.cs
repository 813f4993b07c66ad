/*
 * Persists the device's activation state as indented JSON in a machine-wide folder under common
 * application data. Load never throws: a missing, unreadable or malformed file yields a fresh
 * default config, so callers see an unactivated device rather than an error. Save writes a
 * temporary file and then moves it over the real one.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Watcher247Client.Shared;

public sealed class LocalDeviceConfig
{
    [JsonPropertyName("apiBaseUrl")]
    public string ApiBaseUrl { get; set; } = "https://api.monitoring.example/v1";

    [JsonPropertyName("deviceToken")]
    public string DeviceToken { get; set; } = "";

    [JsonPropertyName("phoneNumber")]
    public string PhoneNumber { get; set; } = "";

    [JsonPropertyName("deviceName")]
    public string DeviceName { get; set; } = "";

    [JsonPropertyName("activatedAtUtc")]
    public DateTime? ActivatedAtUtc { get; set; }

    /// <summary>
    /// Activation is judged only by a non-blank token, and JsonIgnore keeps this computed flag out
    /// of the file.
    /// </summary>
    [JsonIgnore]
    public bool IsActivated => !string.IsNullOrWhiteSpace(DeviceToken);
}

public static class LocalDeviceStore
{
    /// <summary>
    /// Web defaults make reads case-insensitive, so keys in any casing still bind on Load.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    public static string GetConfigDirectory()
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Watcher247");

    public static string GetConfigPath()
        => Path.Combine(GetConfigDirectory(), "device.json");

    public static LocalDeviceConfig Load()
    {
        var path = GetConfigPath();
        if (!File.Exists(path))
        {
            return new LocalDeviceConfig();
        }
        try
        {
            var json = File.ReadAllText(path);
            return JsonSerializer.Deserialize<LocalDeviceConfig>(json, JsonOptions) ?? new LocalDeviceConfig();
        }
        catch
        {
            return new LocalDeviceConfig();
        }
    }

    public static void Save(LocalDeviceConfig config)
    {
        Directory.CreateDirectory(GetConfigDirectory());
        var path = GetConfigPath();
        var tempPath = path + ".tmp";
        var json = JsonSerializer.Serialize(config, JsonOptions);
        File.WriteAllText(tempPath, json);
        // Because the move happens only after the temp file is fully written, a failure while
        // writing leaves the previous device.json unchanged rather than truncated.
        File.Move(tempPath, path, overwrite: true);
    }
}
