/*
 * Wraps one HttpClient to call a JSON device API at paths relative to a base URL, sending a bearer
 * device token once one is set. Each typed call goes through GetAsync or PostAsync, which pass the
 * response to ReadOrThrowAsync. ReadOrThrowAsync either deserializes the body with the shared
 * JsonOptions or turns a failed status into an ApiException whose code and message come from
 * ExtractErrorAsync. The download call checks status the same way but streams the body to a file
 * instead of deserializing it. The token lives in the default headers, so it applies to every
 * request made after it is set.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Watcher247Client.Shared;

public sealed class ApiClient : IDisposable
{
    private readonly HttpClient _http;

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads, and the enum converter sends
    /// LastBootReason by name, e.g. "CleanShutdown" instead of 1.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = CreateJsonOptions();

    private static JsonSerializerOptions CreateJsonOptions()
        => new(JsonSerializerDefaults.Web)
        {
            Converters = { new JsonStringEnumConverter() }
        };

    public ApiClient(string baseUrl, string? deviceToken = null, HttpMessageHandler? handler = null)
    {
        _http = handler == null ? new HttpClient() : new HttpClient(handler);
        _http.BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/");
        _http.Timeout = TimeSpan.FromSeconds(20);
        // A null or empty token leaves requests without an Authorization header until
        // SetDeviceToken is called.
        if (!string.IsNullOrEmpty(deviceToken))
        {
            SetDeviceToken(deviceToken);
        }
    }

    public void SetDeviceToken(string deviceToken)
    {
        // Replaces any earlier token for all later requests from this instance.
        _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", deviceToken);
    }

    public Task<ActivateResponse> ActivateAsync(string activationCode, CancellationToken ct = default)
        => PostAsync<ActivateRequest, ActivateResponse>("activate", new ActivateRequest { ActivationCode = activationCode }, ct);

    public Task<DeviceSettings> GetSettingsAsync(CancellationToken ct = default)
        => GetAsync<DeviceSettings>("device/settings", ct);

    public Task<DeviceSettings> SaveSettingsAsync(SaveSettingsRequest request, CancellationToken ct = default)
        => PostAsync<SaveSettingsRequest, DeviceSettings>("device/settings", request, ct);

    public Task<HeartbeatResponse> SendHeartbeatAsync(HeartbeatRequest request, CancellationToken ct = default)
        => PostAsync<HeartbeatRequest, HeartbeatResponse>("device/heartbeat", request, ct);

    /// <summary>
    /// A null body is serialized as the JSON literal null.
    /// </summary>
    public Task<TestActionResponse> TestMessageAsync(CancellationToken ct = default)
        => PostAsync<object?, TestActionResponse>("device/test-message", null, ct);

    public Task<TestActionResponse> TestCallAsync(CancellationToken ct = default)
        => PostAsync<object?, TestActionResponse>("device/test-call", null, ct);

    public Task<ClientVersionInfoResponse> GetLatestClientVersionAsync(CancellationToken ct = default)
        => GetAsync<ClientVersionInfoResponse>("client/version", ct);

    public async Task DownloadLatestClientAsync(string destinationFilePath, CancellationToken ct = default)
    {
        // ResponseHeadersRead returns once headers arrive, so the body can be streamed to disk
        // rather than buffered whole in memory.
        using var response = await _http.GetAsync("client/download", HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            var (code, msg) = await ExtractErrorAsync(response, ct).ConfigureAwait(false);
            throw new ApiException(code, msg);
        }

        // FileMode.Create truncates an existing file, and a copy that fails midway leaves the
        // partly written file in place.
        await using var fileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
        await using var responseStream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        await responseStream.CopyToAsync(fileStream, ct).ConfigureAwait(false);
    }

    private async Task<TResponse> GetAsync<TResponse>(string relativeUrl, CancellationToken ct)
    {
        using var response = await _http.GetAsync(relativeUrl, ct).ConfigureAwait(false);
        return await ReadOrThrowAsync<TResponse>(response, ct).ConfigureAwait(false);
    }

    private async Task<TResponse> PostAsync<TRequest, TResponse>(string relativeUrl, TRequest body, CancellationToken ct)
    {
        using var response = await _http.PostAsJsonAsync(relativeUrl, body, JsonOptions, ct).ConfigureAwait(false);
        return await ReadOrThrowAsync<TResponse>(response, ct).ConfigureAwait(false);
    }

    private static async Task<TResponse> ReadOrThrowAsync<TResponse>(HttpResponseMessage response, CancellationToken ct)
    {
        if (!response.IsSuccessStatusCode)
        {
            var (code, msg) = await ExtractErrorAsync(response, ct).ConfigureAwait(false);
            throw new ApiException(code, msg);
        }

        // A body that deserializes to null, such as the literal null, raises INTERNAL_ERROR
        // instead of returning null.
        var result = await response.Content.ReadFromJsonAsync<TResponse>(JsonOptions, ct).ConfigureAwait(false);
        if (result == null)
        {
            throw new ApiException("INTERNAL_ERROR", "استجابة فارغة غير متوقعة من السيرفر.");
        }
        return result;
    }

    private static async Task<(string Code, string Message)> ExtractErrorAsync(HttpResponseMessage response, CancellationToken ct)
    {
        string errorCode = "INTERNAL_ERROR";
        // This fallback, e.g. "HTTP 404 Not Found", is kept when the body lacks the error shape or
        // has an empty code.
        string errorMessage = $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}";
        try
        {
            // A parse failure, such as a non-JSON or empty body, is swallowed so the fallback code
            // and message are returned.
            var errBody = await response.Content.ReadFromJsonAsync<ApiErrorBody>(JsonOptions, ct).ConfigureAwait(false);
            if (errBody?.Error != null && !string.IsNullOrEmpty(errBody.Error.Code))
            {
                errorCode = errBody.Error.Code;
                errorMessage = errBody.Error.Message;
            }
        }
        catch
        {
        }
        return (errorCode, errorMessage);
    }

    public void Dispose()
    {
        // Disposing the HttpClient also disposes a handler passed to the constructor.
        _http.Dispose();
    }
}
