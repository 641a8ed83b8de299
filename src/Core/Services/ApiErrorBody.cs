/*
 * Error details the platform API returns on failure; the correlation and upgrade fields may be
 * absent.
 */
using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

public sealed record ApiErrorBody(
    [property: JsonPropertyName("code")] string Code,
    [property: JsonPropertyName("message")] string Message,
    [property: JsonPropertyName("correlation_id")] string? CorrelationId = null,
    [property: JsonPropertyName("upgrade_url")] string? UpgradeUrl = null);
