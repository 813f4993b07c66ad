/*
 * Tests how GetPublicIpAsync tries its sources in order, each source getting the next queued
 * reply. A failed status, or text that isn't an address, moves on to the next source. A valid
 * address is returned trimmed, and when no source gives one the result is an empty string.
 */
using System.Net;

namespace Watcher247Client.Shared.Tests;

public sealed class PublicIpHelperTests
{
    [Fact]
    public async Task PassesOverFailingAndInvalidSources_ReturnsFirstValidAddressTrimmed()
    {
        using var http = new HttpClient(new QueuedHandler(
            QueuedHandler.Answer(HttpStatusCode.ServiceUnavailable, ""),
            QueuedHandler.Answer(HttpStatusCode.OK, "<html>blocked</html>"),
            QueuedHandler.Answer(HttpStatusCode.OK, " 203.0.113.7\n")));

        Assert.Equal("203.0.113.7", await PublicIpHelper.GetPublicIpAsync(http));
    }

    [Fact]
    public async Task NoSourceGivesAnAddress_ReturnsEmpty()
    {
        // The three replies fail in three different ways: text that isn't an address, an error
        // status, and an empty body.
        using var http = new HttpClient(new QueuedHandler(
            QueuedHandler.Answer(HttpStatusCode.OK, "not an address"),
            QueuedHandler.Answer(HttpStatusCode.InternalServerError, ""),
            QueuedHandler.Answer(HttpStatusCode.OK, "")));

        Assert.Equal("", await PublicIpHelper.GetPublicIpAsync(http));
    }
}
