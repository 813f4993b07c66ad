using System.Text.Json.Serialization;

namespace Watcher247Client.Shared;

/// <summary>
/// الرد الافتراضي لأي خطأ في السيرفر (Error Response)
/// </summary>
public sealed class ApiErrorBody
{
    /// <summary>
    /// Defaults to an empty detail; an empty Code makes ExtractErrorAsync keep the HTTP status text
    /// instead.
    /// </summary>
    [JsonPropertyName("error")]
    public ApiErrorDetail Error { get; set; } = new();
}

public sealed class ApiErrorDetail
{
    [JsonPropertyName("code")]
    public string Code { get; set; } = "";

    [JsonPropertyName("message")]
    public string Message { get; set; } = "";
}

/// <summary>
/// استثناء مخصص لأخطاء الـ API
/// </summary>
public sealed class ApiException : Exception
{
    /// <summary>
    /// The server's code, or INTERNAL_ERROR when the reply carried none or was an empty success.
    /// </summary>
    public string ErrorCode { get; }

    public ApiException(string errorCode, string message)
        : base(message)
    {
        ErrorCode = errorCode;
    }
}
