/*
 * Tests ApiClient in two ways. ApiClientErrorTests feeds it canned HTTP replies through
 * QueuedHandler to check how failures become ApiException. ApiClientJobTests runs each client job
 * against the API host that WebApplicationFactory starts in memory. xUnit builds a new class
 * instance for each test, so each job test gets a fresh server, and activation codes and device
 * state never carry over between tests. Tests that need a token activate first through
 * ActivateAsync.
 */
using System.Net;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Watcher247Client.Shared.Tests;

public sealed class ApiClientErrorTests
{
    [Fact]
    public async Task ErrorStatusWithoutErrorBody_ThrowsInternalErrorWithHttpStatus()
    {
        // A 500 whose body is HTML has no error JSON. The client is expected to fall back to
        // INTERNAL_ERROR, with a message built from the status code and its reason phrase.
        using var api = new ApiClient("http://localhost/v1", handler: new QueuedHandler(
            QueuedHandler.Answer(HttpStatusCode.InternalServerError, "<html>Server Error</html>")));

        var e = await Assert.ThrowsAsync<ApiException>(() => api.GetSettingsAsync());

        Assert.Equal("INTERNAL_ERROR", e.ErrorCode);
        Assert.Equal("HTTP 500 Internal Server Error", e.Message);
    }

    [Fact]
    public async Task SuccessWithNullBody_ThrowsInternalError()
    {
        // A 200 whose body is the JSON literal null gives no object. The client must report this
        // as INTERNAL_ERROR instead of returning null.
        using var api = new ApiClient("http://localhost/v1", handler: new QueuedHandler(
            QueuedHandler.Answer(HttpStatusCode.OK, "null")));

        var e = await Assert.ThrowsAsync<ApiException>(() => api.GetLatestClientVersionAsync());

        Assert.Equal("INTERNAL_ERROR", e.ErrorCode);
    }
}

public sealed class ApiClientJobTests : IDisposable
{
    private static readonly string ClientFile = typeof(ApiClient).Assembly.Location;

    /// <summary>
    /// UseSetting fills the ClientFile key that the server's version and download routes read. The
    /// assembly holding ApiClient serves as a file that surely exists.
    /// </summary>
    private readonly WebApplicationFactory<Program> _server = new WebApplicationFactory<Program>()
        .WithWebHostBuilder(b => b.UseSetting("ClientFile", ClientFile));
    private readonly ApiClient _api;

    /// <summary>
    /// CreateHandler passes requests straight into the in-memory test server, so nothing is ever
    /// sent over the network to localhost. Reading _server.Server also starts that server before
    /// the first request.
    /// </summary>
    public ApiClientJobTests() => _api = new ApiClient("http://localhost/v1", handler: _server.Server.CreateHandler());

    public void Dispose()
    {
        _api.Dispose();
        _server.Dispose();
    }

    /// <summary>
    /// Expects the server's configuration to map DEMO-1002 to the PRO plan. Because every test gets
    /// a fresh server, this one-use code works again in each test.
    /// </summary>
    private async Task ActivateAsync()
        => _api.SetDeviceToken((await _api.ActivateAsync("DEMO-1002")).DeviceToken);

    [Fact]
    public async Task Activate_TokenAuthorisesNextCall_WrongCodeThrowsServerError()
    {
        await ActivateAsync();
        Assert.Equal("PRO", (await _api.GetSettingsAsync()).PlanCode);

        // The second use of the same code fails, because the server records each code it has
        // accepted and refuses it after that.
        var e = await Assert.ThrowsAsync<ApiException>(() => _api.ActivateAsync("DEMO-1002"));
        Assert.Equal("INVALID_ACTIVATION_CODE", e.ErrorCode);
        Assert.Equal("رمز التفعيل غير صحيح أو مستخدم مسبقاً.", e.Message);
    }

    [Fact]
    public async Task SaveSettings_ComesBackOnNextRead()
    {
        await ActivateAsync();
        // Only DeviceName and NotifyOnCall are set, so the other three flags go out as false. The
        // tuple check confirms that all five come back as they were sent.
        await _api.SaveSettingsAsync(new SaveSettingsRequest { DeviceName = "office-pc", NotifyOnCall = true });

        var settings = await _api.GetSettingsAsync();
        Assert.Equal(("office-pc", false, true, false, false),
            (settings.DeviceName, settings.NotifyOnMessage, settings.NotifyOnCall, settings.NotifyOnDiskRam, settings.NotifyOnIpChange));
    }

    [Fact]
    public async Task Heartbeat_IsAcknowledged()
    {
        await ActivateAsync();
        var response = await _api.SendHeartbeatAsync(new HeartbeatRequest { DiskFreePercent = 40, LastBootReason = LastBootReason.CleanShutdown });
        Assert.True(response.Ack);
    }

    [Fact]
    public async Task TestMessageAndCall_AreSentAndCounted()
    {
        await ActivateAsync();
        Assert.True((await _api.TestMessageAsync()).Sent);
        Assert.True((await _api.TestCallAsync()).Sent);

        // Usage is recounted from the stored send times on every settings read, so the one message
        // and one call already show up in Today.
        var usage = (await _api.GetSettingsAsync()).Usage;
        Assert.Equal((1, 1), (usage.Messages.Today, usage.Calls.Today));
    }

    [Fact]
    public async Task Download_MatchesReportedVersion_FailsWithoutToken()
    {
        var file = Path.GetTempFileName();
        // With no activation yet there is no token, so the server's Bearer check answers 401 with
        // UNAUTHORIZED.
        var e = await Assert.ThrowsAsync<ApiException>(() => _api.DownloadLatestClientAsync(file));
        Assert.Equal("UNAUTHORIZED", e.ErrorCode);

        await ActivateAsync();
        var version = await _api.GetLatestClientVersionAsync();
        await _api.DownloadLatestClientAsync(file);

        // The size and SHA-256 of the downloaded bytes must match what the version route reported
        // for the same file.
        Assert.Equal(version.SizeBytes, new FileInfo(file).Length);
        Assert.Equal(version.Sha256, Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(file))));
        File.Delete(file);
    }
}
