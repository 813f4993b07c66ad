// Stand-in for the Watcher247 monitoring API server, which can't be had here: it does the work
// of each route that ApiClient calls, with its state in memory. Not the real service.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;
using Watcher247Client.Shared;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var codes = app.Configuration.GetSection("ActivationCodes").Get<Dictionary<string, ActivateResponse>>() ?? [];
var plans = app.Configuration.GetSection("Plans").Get<Dictionary<string, DeviceLimits>>() ?? [];
var usedCodes = new ConcurrentDictionary<string, bool>();
var devices = new ConcurrentDictionary<string, Device>();

app.MapPost("/v1/activate", async (HttpRequest request) =>
{
    var code = (await request.ReadFromJsonAsync<ActivateRequest>(ApiClient.JsonOptions))?.ActivationCode ?? "";
    if (!codes.TryGetValue(code, out var owner) || !usedCodes.TryAdd(code, true))
    {
        return Error(400, "INVALID_ACTIVATION_CODE", "رمز التفعيل غير صحيح أو مستخدم مسبقاً.");
    }
    var activated = new ActivateResponse
    {
        DeviceToken = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32)),
        PhoneNumber = owner.PhoneNumber,
        CustomerDisplayName = owner.CustomerDisplayName,
        PlanCode = owner.PlanCode,
        ActivatedAtUtc = DateTime.UtcNow
    };
    var settings = new DeviceSettings { PlanCode = owner.PlanCode, Limits = plans.GetValueOrDefault(owner.PlanCode) ?? new() };
    devices[activated.DeviceToken] = new Device(owner.PhoneNumber, settings);
    return Json(activated);
});

var api = app.MapGroup("/v1").AddEndpointFilter(async (context, next) =>
{
    var auth = context.HttpContext.Request.Headers.Authorization.ToString();
    if (!auth.StartsWith("Bearer ") || !devices.TryGetValue(auth["Bearer ".Length..], out var device))
    {
        return Error(401, "UNAUTHORIZED", "الجهاز غير مفعّل أو رمز الوصول غير صالح.");
    }
    context.HttpContext.Items[nameof(Device)] = device;
    return await next(context);
});

api.MapGet("device/settings", (HttpContext http) => HandSettings(Current(http)));

api.MapPost("device/settings", async (HttpContext http) =>
{
    var request = await http.Request.ReadFromJsonAsync<SaveSettingsRequest>(ApiClient.JsonOptions);
    var device = Current(http);
    lock (device)
    {
        device.Settings.DeviceName = request!.DeviceName;
        device.Settings.NotifyOnMessage = request.NotifyOnMessage;
        device.Settings.NotifyOnCall = request.NotifyOnCall;
        device.Settings.NotifyOnDiskRam = request.NotifyOnDiskRam;
        device.Settings.NotifyOnIpChange = request.NotifyOnIpChange;
        return HandSettings(device);
    }
});

api.MapPost("device/heartbeat", async (HttpContext http) =>
{
    var heartbeat = await http.Request.ReadFromJsonAsync<HeartbeatRequest>(ApiClient.JsonOptions);
    var device = Current(http);
    lock (device)
    {
        device.LastHeartbeat = heartbeat;
        return Json(new HeartbeatResponse { Ack = true, ServerTimeUtc = DateTime.UtcNow, SettingsChanged = device.SettingsChanged });
    }
});

api.MapPost("device/test-message", (HttpContext http) => SendTest(Current(http), "رسالة الاختبار", d => d.MessagesSent, d => d.Settings.Limits.Messages));
api.MapPost("device/test-call", (HttpContext http) => SendTest(Current(http), "مكالمة الاختبار", d => d.CallsSent, d => d.Settings.Limits.Calls));

api.MapGet("client/version", () => ClientFile() is { } file
    ? Json(new ClientVersionInfoResponse
    {
        FileVersion = FileVersionInfo.GetVersionInfo(file).FileVersion ?? "",
        Sha256 = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(file))),
        SizeBytes = new FileInfo(file).Length
    })
    : ClientNotFound());

api.MapGet("client/download", () => ClientFile() is { } file ? Results.File(file, "application/octet-stream") : ClientNotFound());

app.Run();

IResult SendTest(Device device, string kind, Func<Device, List<DateTime>> sent, Func<Device, UsageLimits> limits)
{
    lock (device)
    {
        var usage = Count(sent(device));
        var limit = limits(device);
        var reached = usage.Today >= limit.Daily ? $"اليومي ({limit.Daily})"
            : usage.ThisWeek >= limit.Weekly ? $"الأسبوعي ({limit.Weekly})"
            : usage.ThisMonth >= limit.Monthly ? $"الشهري ({limit.Monthly})"
            : null;
        if (reached != null)
        {
            return Json(new TestActionResponse { Sent = false, Message = $"لم تُرسل {kind}: تم بلوغ الحد {reached}." });
        }
        app.Logger.LogInformation("Would send {Kind} via {Channel} to {Phone}", kind, device.Settings.NotificationChannel, device.PhoneNumber);
        sent(device).Add(DateTime.UtcNow);
        return Json(new TestActionResponse { Sent = true, Message = $"تم إرسال {kind} إلى {device.PhoneNumber}." });
    }
}

static IResult HandSettings(Device device)
{
    lock (device)
    {
        device.Settings.Usage = new DeviceUsage { Messages = Count(device.MessagesSent), Calls = Count(device.CallsSent) };
        device.SettingsChanged = false;
        return Json(device.Settings);
    }
}

static UsageCounters Count(List<DateTime> sent)
{
    var today = DateTime.UtcNow.Date;
    var weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
    var monthStart = new DateTime(today.Year, today.Month, 1, 0, 0, 0, DateTimeKind.Utc);
    return new UsageCounters
    {
        Today = sent.Count(t => t >= today),
        ThisWeek = sent.Count(t => t >= weekStart),
        ThisMonth = sent.Count(t => t >= monthStart)
    };
}

string? ClientFile()
    => app.Configuration["ClientFile"] is { Length: > 0 } file && File.Exists(file) ? Path.GetFullPath(file) : null;

static IResult ClientNotFound() => Error(404, "NOT_FOUND", "ملف العميل غير متوفر.");

static Device Current(HttpContext http) => (Device)http.Items[nameof(Device)]!;

static IResult Json(object value) => Results.Json(value, ApiClient.JsonOptions);

static IResult Error(int status, string code, string message)
    => Results.Json(new ApiErrorBody { Error = new ApiErrorDetail { Code = code, Message = message } }, ApiClient.JsonOptions, statusCode: status);

sealed class Device(string phoneNumber, DeviceSettings settings)
{
    public string PhoneNumber { get; } = phoneNumber;
    public DeviceSettings Settings { get; } = settings;
    public bool SettingsChanged { get; set; } = true;
    public HeartbeatRequest? LastHeartbeat { get; set; }
    public List<DateTime> MessagesSent { get; } = [];
    public List<DateTime> CallsSent { get; } = [];
}
