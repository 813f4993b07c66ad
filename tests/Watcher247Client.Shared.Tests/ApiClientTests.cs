using System.Net;

namespace Watcher247Client.Shared.Tests;

public sealed class ApiClientErrorTests
{
    [Fact]
    public async Task ErrorStatusWithoutErrorBody_ThrowsInternalErrorWithHttpStatus()
    {
        using var api = new ApiClient("http://localhost/v1", handler: new QueuedHandler(
            QueuedHandler.Answer(HttpStatusCode.InternalServerError, "<html>Server Error</html>")));

        var e = await Assert.ThrowsAsync<ApiException>(() => api.GetSettingsAsync());

        Assert.Equal("INTERNAL_ERROR", e.ErrorCode);
        Assert.Equal("HTTP 500 Internal Server Error", e.Message);
    }

    [Fact]
    public async Task SuccessWithNullBody_ThrowsInternalError()
    {
        using var api = new ApiClient("http://localhost/v1", handler: new QueuedHandler(
            QueuedHandler.Answer(HttpStatusCode.OK, "null")));

        var e = await Assert.ThrowsAsync<ApiException>(() => api.GetLatestClientVersionAsync());

        Assert.Equal("INTERNAL_ERROR", e.ErrorCode);
    }
}
