/*
 * Asks a fixed list of public IP echo services in order and returns the first reply that parses as
 * an IP address. If every source fails or returns something else, it returns an empty string.
 */
using System.Net;

namespace Watcher247Client.Shared;

public static class PublicIpHelper
{
    private static readonly string[] Sources =
    [
        "https://api.ipify.org",
        "https://ipv4.icanhazip.com",
        "https://checkip.amazonaws.com"
    ];

    public static async Task<string> GetPublicIpAsync(HttpClient httpClient, CancellationToken ct = default)
    {
        foreach (var source in Sources)
        {
            try
            {
                // Trim strips surrounding whitespace such as a trailing newline so the parse can
                // succeed.
                var value = (await httpClient.GetStringAsync(source, ct).ConfigureAwait(false)).Trim();
                if (IsValidIp(value))
                {
                    return value;
                }
            }
            catch
            {
            }
        }
        return string.Empty;
    }

    private static bool IsValidIp(string? s)
        => !string.IsNullOrWhiteSpace(s) && s.Length < 46 && IPAddress.TryParse(s, out _);
}
