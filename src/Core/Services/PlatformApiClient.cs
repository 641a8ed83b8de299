/*
 * Wraps the platform's HTTP API for trial, license, seat, version and counter-patch calls. Each
 * call builds a body, header or query from its arguments and sends it through the injected
 * HttpClient using relative paths, so that client needs a base address. Every call then hands the
 * response to ReadResponseAsync, which turns non-success codes into PlatformApiException and
 * deserializes success bodies with LordabexJsonContext type info. Trial, activation, revalidation,
 * version and recovery calls let failures escape, while the manifest and license-status calls
 * catch everything and return null.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace Lordabex.Core.Services;

/// <summary>
/// Carries the parsed or fallback error body plus the numeric HTTP status; Message is the body's
/// message.
/// </summary>
public sealed class PlatformApiException : Exception
{
    public ApiErrorBody Error { get; }
    public int StatusCode { get; }

    public PlatformApiException(ApiErrorBody error, int statusCode) : base(error.Message)
    {
        Error = error;
        StatusCode = statusCode;
    }
}

public sealed class PlatformApiClient : IPlatformApiClient
{
    private readonly HttpClient _http;

    public PlatformApiClient(HttpClient http)
    {
        _http = http;
    }

    /// <summary>
    /// Any non-success status surfaces as PlatformApiException from ReadResponseAsync.
    /// </summary>
    public async Task<TrialResponse> RequestTrialAsync(string fingerprintHash, CancellationToken ct = default)
    {
        var request = new TrialRequest(fingerprintHash);
        var response = await _http.PostAsJsonAsync("api/v1/trial", request, LordabexJsonContext.Default.TrialRequest, ct);
        return await ReadResponseAsync(response, LordabexJsonContext.Default.TrialResponse, ct);
    }

    public async Task<ActivateResponse> ActivateAsync(
        string licenseKey,
        string fingerprintHash,
        CancellationToken ct = default)
    {
        var request = new ActivateRequest(fingerprintHash);
        // The key is escaped into the path so characters cannot alter the route: a key "AB/CD" is
        // sent as "AB%2FCD".
        var response = await _http.PostAsJsonAsync(
            $"api/v1/licenses/{Uri.EscapeDataString(licenseKey)}/seats/activate",
            request,
            LordabexJsonContext.Default.ActivateRequest,
            ct);
        return await ReadResponseAsync(response, LordabexJsonContext.Default.ActivateResponse, ct);
    }

    public async Task<RevalidateResponse> RevalidateAsync(
        string seatKey,
        string fingerprintHash,
        CancellationToken ct = default)
    {
        // Every revalidation from this method sends the fixed reason client_startup.
        var request = new RevalidateRequest(fingerprintHash, "client_startup");
        // Built as a raw message so the seat key travels in a header on this request only, not on
        // the shared client.
        var message = new HttpRequestMessage(HttpMethod.Post, "api/v1/seats/revalidate");
        message.Headers.Add("X-Capability-Key", seatKey);
        message.Content = JsonContent.Create(request, LordabexJsonContext.Default.RevalidateRequest);

        var response = await _http.SendAsync(message, ct);
        return await ReadResponseAsync(response, LordabexJsonContext.Default.RevalidateResponse, ct);
    }

    public async Task<ProductVersionResponse> GetProductVersionAsync(
        string productId,
        string channel = "stable",
        CancellationToken ct = default)
    {
        // Both values are escaped; the channel is stable when the caller omits it.
        var response = await _http.GetAsync(
            $"api/v1/products/{Uri.EscapeDataString(productId)}/version?channel={Uri.EscapeDataString(channel)}",
            ct);
        return await ReadResponseAsync(response, LordabexJsonContext.Default.ProductVersionResponse, ct);
    }

    public async Task<CounterPatchManifestResponse?> GetCounterPatchManifestAsync(string seatKey, CancellationToken ct = default)
    {
        // A blank seat key skips the network call and returns the same null as a missing manifest.
        if (string.IsNullOrWhiteSpace(seatKey))
            return null;

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "api/v1/products/lordabex/counter-patches/manifest");
            request.Headers.Add("X-Capability-Key", seatKey);
            using var response = await _http.SendAsync(request, ct);
            // A 404 yields null rather than an exception.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                return null;
            return await ReadResponseAsync(response, LordabexJsonContext.Default.CounterPatchManifestResponse, ct);
        }
        catch
        {
            // Network errors, cancellation, bad JSON and PlatformApiException from other status
            // codes all become null, so callers cannot tell the cause.
            return null;
        }
    }

    public async Task<LicenseStatusResponse?> GetLicenseStatusAsync(string masterKey, CancellationToken ct = default)
    {
        try
        {
            var request = new MasterKeyRequest(masterKey);
            var response = await _http.PostAsJsonAsync("api/v1/licenses/manage/status", request, LordabexJsonContext.Default.MasterKeyRequest, ct);
            // A 401 returns null; other failures also reach null through the catch below.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                return null;
            return await ReadResponseAsync(response, LordabexJsonContext.Default.LicenseStatusResponse, ct);
        }
        catch
        {
            return null;
        }
    }

    public async Task<RecoverLicenseResponse?> RecoverLicenseAsync(string fingerprintHash, CancellationToken ct = default)
    {
        var request = new RecoverLicenseRequest(fingerprintHash);
        var response = await _http.PostAsJsonAsync("api/v1/licenses/recover", request, LordabexJsonContext.Default.RecoverLicenseRequest, ct);
        // A 404 returns null; any other non-success code still throws PlatformApiException.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            return null;
        return await ReadResponseAsync(response, LordabexJsonContext.Default.RecoverLicenseResponse, ct);
    }

    /// <summary>
    /// Reads the body as a string first so the same text can be parsed either as the error envelope
    /// or as T.
    /// </summary>
    private static async Task<T> ReadResponseAsync<T>(
        HttpResponseMessage response,
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> typeInfo,
        CancellationToken ct)
    {
        var content = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            ApiErrorBody? error = null;
            try
            {
                // A failure body that is empty or not envelope JSON is ignored here, and the
                // generic unknown_error body is used instead.
                var envelope = JsonSerializer.Deserialize(content, LordabexJsonContext.Default.ApiErrorEnvelope);
                error = envelope?.Error;
            }
            catch
            {
            }

            throw new PlatformApiException(
                error ?? new ApiErrorBody("unknown_error", "An unexpected error occurred."),
                (int)response.StatusCode);
        }

        // Malformed success JSON throws JsonException from here; only a literal JSON null reaches
        // the empty-response exception.
        var result = JsonSerializer.Deserialize<T>(content, typeInfo);
        if (result is null)
            throw new InvalidOperationException("Empty response from platform API.");

        return result;
    }
}
