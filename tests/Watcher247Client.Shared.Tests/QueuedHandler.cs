using System.Net;

namespace Watcher247Client.Shared.Tests;

/// <summary>
/// Answers each request with the next of the given responses, in turn.
/// </summary>
internal sealed class QueuedHandler(params HttpResponseMessage[] answers) : HttpMessageHandler
{
    private int _next;

    public static HttpResponseMessage Answer(HttpStatusCode status, string body)
        => new(status) { Content = new StringContent(body) };

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        => Task.FromResult(answers[_next++]);
}
