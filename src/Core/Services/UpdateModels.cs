using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

/// <summary>
/// JSON shape for GET /api/v1/products/{product}/version, using the
/// snake_case names the API sends.
/// </summary>
public sealed record ProductVersionResponse(
    [property: JsonPropertyName("version")]               string Version,
    [property: JsonPropertyName("min_supported_version")] string? MinSupportedVersion,
    [property: JsonPropertyName("download_url")]          string? DownloadUrl,
    [property: JsonPropertyName("sha256")]                string? Sha256,
    [property: JsonPropertyName("release_notes")]         string? ReleaseNotes);

/// <summary>
/// JSON shape for GET /api/v1/products/lordabex/counter-patches/manifest.
/// </summary>
public sealed record CounterPatchManifestResponse(
    [property: JsonPropertyName("version")]         string Version,
    [property: JsonPropertyName("min_app_version")] string MinAppVersion,
    [property: JsonPropertyName("download_url")]    string? DownloadUrl,
    [property: JsonPropertyName("sha256")]          string? Sha256);
