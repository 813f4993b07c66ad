namespace Watcher247Client.Shared;

/// <summary>
/// تعريف سبب اعادة تشغيل النظام الأخير لرفعه للسيرفر
/// </summary>
public enum LastBootReason
{
    /// <summary>
    /// Values are pinned, but ApiClient serializes members by name, so renaming a member changes
    /// what is sent.
    /// </summary>
    Unknown = 0,
    CleanShutdown = 1,
    UnexpectedShutdown = 2,
    WindowsUpdateRestart = 3,
    UserInitiated = 4
}
