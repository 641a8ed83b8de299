using System.Text.Json.Serialization;

namespace Lordabex.Core.Models;

/// <summary>
/// Strings and lists default to empty, so a response that lacks a key gives empty values instead of
/// null.
/// </summary>
public class PatchCatalog
{
    [JsonPropertyName("catalog_version")]
    public string CatalogVersion { get; set; } = "";

    [JsonPropertyName("last_updated")]
    public string LastUpdated { get; set; } = "";

    [JsonPropertyName("patches")]
    public List<PatchDefinition> Patches { get; set; } = new();
}

public class CounterPatchEnvelope
{
    [JsonPropertyName("_sf_schema_id")]
    public string SchemaId { get; set; } = "";

    [JsonPropertyName("_sf_origin")]
    public string Origin { get; set; } = "";

    [JsonPropertyName("_sf_version")]
    public string Version { get; set; } = "";

    /// <summary>
    /// Left nullable: an absent key leaves this null, unlike the other collections, so callers must
    /// check it.
    /// </summary>
    [JsonPropertyName("_sf_binding_classes")]
    public List<string>? BindingClasses { get; set; }

    [JsonPropertyName("_sf_fingerprint_target")]
    public string FingerprintTarget { get; set; } = "";

    [JsonPropertyName("_sf_artifacts")]
    public Dictionary<string, CounterPatchArtifact> Artifacts { get; set; } = new();

    [JsonPropertyName("patches")]
    public List<PatchDefinition> Patches { get; set; } = new();
}

public class CounterPatchArtifact
{
    [JsonPropertyName("url")]
    public string Url { get; set; } = "";

    [JsonPropertyName("checksum_sha256")]
    public string ChecksumSha256 { get; set; } = "";
}
