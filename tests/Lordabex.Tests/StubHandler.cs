/*
 * Gives tests an HttpClient whose requests never leave the process. Client binds a client to this
 * handler at a fixed base address. SendAsync records each request before calling the supplied
 * response function, and Json and Refusal build canned replies.
 */
using System.Net;

namespace Lordabex.Tests;

/// <summary>
/// Answers HttpClient requests in the test process, recording each one with its body.
/// </summary>
public sealed class StubHandler(Func<HttpRequestMessage, HttpResponseMessage> respond) : HttpMessageHandler
{
    public List<(HttpRequestMessage Request, string Body)> Requests { get; } = new();

    public HttpClient Client() => new(this) { BaseAddress = new Uri("https://vendor.test/") };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // The body is read before respond runs, so a respond that throws still leaves the request
        // recorded. A request without content records an empty string.
        Requests.Add((request, request.Content is null ? "" : await request.Content.ReadAsStringAsync(ct)));
        return respond(request);
    }

    public static HttpResponseMessage Json(HttpStatusCode status, string json) =>
        new(status) { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") };

    /// <summary>
    /// Always a 403 with code, message and upgrade_url under an error object; a missing link is
    /// written as JSON null.
    /// </summary>
    public static HttpResponseMessage Refusal(string code, string message, string? upgradeUrl = null) =>
        Json(HttpStatusCode.Forbidden,
            $$"""{ "error": { "code": "{{code}}", "message": "{{message}}", "upgrade_url": {{(upgradeUrl is null ? "null" : $"\"{upgradeUrl}\"")}} } }""");
}
