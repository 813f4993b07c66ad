/*
 * Defines the JSON request and response shapes exchanged with the device API, with each property
 * pinned to a camelCase wire name. Activation returns a token and plan details. Settings carry
 * per-channel limits and usage counters. Heartbeats report machine health and boot state. The
 * version response describes the downloadable client build.
 */
using System.Text.Json.Serialization;

namespace Watcher247Client.Shared;

// ==========================================
// إعدادات وتفاعل الأجهزة (Device API Payloads)
// ==========================================

public sealed class ActivateRequest
{
    [JsonPropertyName("activationCode")]
    public string ActivationCode { get; set; } = "";
}

public sealed class ActivateResponse
{
    [JsonPropertyName("deviceToken")]
    public string DeviceToken { get; set; } = "";

    [JsonPropertyName("phoneNumber")]
    public string PhoneNumber { get; set; } = "";

    [JsonPropertyName("customerDisplayName")]
    public string? CustomerDisplayName { get; set; }

    [JsonPropertyName("planCode")]
    public string PlanCode { get; set; } = "";

    [JsonPropertyName("activatedAtUtc")]
    public DateTime ActivatedAtUtc { get; set; }
}

public sealed class UsageLimits
{
    [JsonPropertyName("daily")]
    public int Daily { get; set; }

    [JsonPropertyName("weekly")]
    public int Weekly { get; set; }

    [JsonPropertyName("monthly")]
    public int Monthly { get; set; }
}

public sealed class UsageCounters
{
    [JsonPropertyName("today")]
    public int Today { get; set; }

    [JsonPropertyName("thisWeek")]
    public int ThisWeek { get; set; }

    [JsonPropertyName("thisMonth")]
    public int ThisMonth { get; set; }
}

public sealed class DeviceLimits
{
    /// <summary>
    /// Messages and calls each get their own daily, weekly and monthly limits, and DeviceUsage
    /// mirrors them with today, thisWeek and thisMonth counters.
    /// </summary>
    [JsonPropertyName("messages")]
    public UsageLimits Messages { get; set; } = new();

    [JsonPropertyName("calls")]
    public UsageLimits Calls { get; set; } = new();
}

public sealed class DeviceUsage
{
    [JsonPropertyName("messages")]
    public UsageCounters Messages { get; set; } = new();

    [JsonPropertyName("calls")]
    public UsageCounters Calls { get; set; } = new();
}

public sealed class DeviceSettings
{
    /// <summary>
    /// These initializers apply when a response omits a field, so a settings reply without "active"
    /// reads as active with WhatsApp as the channel.
    /// </summary>
    [JsonPropertyName("active")]
    public bool Active { get; set; } = true;

    [JsonPropertyName("deviceName")]
    public string DeviceName { get; set; } = "";

    [JsonPropertyName("notificationChannel")]
    public string NotificationChannel { get; set; } = "WhatsApp";

    [JsonPropertyName("notifyOnMessage")]
    public bool NotifyOnMessage { get; set; } = true;

    [JsonPropertyName("notifyOnCall")]
    public bool NotifyOnCall { get; set; }

    [JsonPropertyName("notifyOnDiskRam")]
    public bool NotifyOnDiskRam { get; set; } = true;

    [JsonPropertyName("notifyOnIpChange")]
    public bool NotifyOnIpChange { get; set; } = true;

    [JsonPropertyName("planCode")]
    public string PlanCode { get; set; } = "";

    [JsonPropertyName("limits")]
    public DeviceLimits Limits { get; set; } = new();

    [JsonPropertyName("usage")]
    public DeviceUsage Usage { get; set; } = new();
}

/// <summary>
/// Only the name and the four notify flags are sent, and the server replies with full
/// DeviceSettings. The flags here default to false, unlike the true defaults in DeviceSettings, so
/// a new request switches them off unless set.
/// </summary>
public sealed class SaveSettingsRequest
{
    [JsonPropertyName("deviceName")]
    public string DeviceName { get; set; } = "";

    [JsonPropertyName("notifyOnMessage")]
    public bool NotifyOnMessage { get; set; }

    [JsonPropertyName("notifyOnCall")]
    public bool NotifyOnCall { get; set; }

    [JsonPropertyName("notifyOnDiskRam")]
    public bool NotifyOnDiskRam { get; set; }

    [JsonPropertyName("notifyOnIpChange")]
    public bool NotifyOnIpChange { get; set; }
}

public sealed class HeartbeatRequest
{
    [JsonPropertyName("diskFreePercent")]
    public double DiskFreePercent { get; set; }

    /// <summary>
    /// DiskFreeGb and CpuUsedPercent are sent as -1 if never set, while DiskFreePercent and
    /// RamUsedPercent default to 0.
    /// </summary>
    [JsonPropertyName("diskFreeGb")]
    public double DiskFreeGb { get; set; } = -1;

    [JsonPropertyName("ramUsedPercent")]
    public double RamUsedPercent { get; set; }

    [JsonPropertyName("cpuUsedPercent")]
    public double CpuUsedPercent { get; set; } = -1;

    [JsonPropertyName("agentVersion")]
    public string AgentVersion { get; set; } = "";

    /// <summary>
    /// An unset value sends "" and an explicit null sends null, and PublicIpHelper returns "" when
    /// no lookup succeeds.
    /// </summary>
    [JsonPropertyName("publicIp")]
    public string? PublicIp { get; set; } = "";

    [JsonPropertyName("systemUptimeSeconds")]
    public long SystemUptimeSeconds { get; set; }

    /// <summary>
    /// Through ApiClient's JsonOptions this goes over the wire as the member name, not its number.
    /// </summary>
    [JsonPropertyName("lastBootReason")]
    public LastBootReason LastBootReason { get; set; } = LastBootReason.Unknown;
}

public sealed class HeartbeatResponse
{
    [JsonPropertyName("ack")]
    public bool Ack { get; set; }

    [JsonPropertyName("serverTimeUtc")]
    public DateTime ServerTimeUtc { get; set; }

    [JsonPropertyName("settingsChanged")]
    public bool SettingsChanged { get; set; }
}

public sealed class TestActionResponse
{
    [JsonPropertyName("sent")]
    public bool Sent { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }
}

public sealed class ClientVersionInfoResponse
{
    [JsonPropertyName("fileVersion")]
    public string FileVersion { get; set; } = "";

    [JsonPropertyName("sha256")]
    public string Sha256 { get; set; } = "";

    [JsonPropertyName("sizeBytes")]
    public long SizeBytes { get; set; }
}
