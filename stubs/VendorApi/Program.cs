// Stand-in for the vendor's platform API, which can't be had here. It serves only the routes that
// Lordabex calls (PlatformApiClient, UpdateService, CounterPatchService, TelemetryService), from a
// data folder (--data, default the git-ignored data/ beside this file):
//   releases/         installers named <name>-<version>.<ext>; the newest is offered as the update,
//                     with min-supported-version.txt, when there, as its minimum supported version
//   counter-patches/  patch catalogs (the PatchCatalog JSON); the newest is offered as the manifest
//   telemetry-received.json  every failure report that was posted, appended in order
// The licence routes always refuse: nothing this stand-in answers can make a licence pass.
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();
var dataDir = Path.GetFullPath(app.Configuration["data"] ?? Path.Combine(SourceDir(), "data"));
var releasesDir = Path.Combine(dataDir, "releases");
var counterPatchesDir = Path.Combine(dataDir, "counter-patches");
var telemetryPath = Path.Combine(dataDir, "telemetry-received.json");
var telemetryLock = new object();
app.Logger.LogInformation("Serving the data folder {DataDir}", dataDir);

// Licence: always refused, with the error envelope that PlatformApiClient reads.
app.MapPost("api/v1/trial", () =>
    Error(403, "trial_unavailable", "This test server grants no trials."));
app.MapPost("api/v1/licenses/{key}/seats/activate", (string key) =>
    Error(403, "invalid_key", "This test server activates no licence key."));
app.MapPost("api/v1/seats/revalidate", () =>
    Error(403, "seat_not_found", "This test server knows no seat."));
app.MapPost("api/v1/licenses/recover", () =>
    Error(404, "not_found", "This test server holds no licence for this device."));
app.MapPost("api/v1/licenses/manage/status", () =>
    Error(401, "invalid_master_key", "This test server knows no master key."));

// Update: the newest installer in releases/, its version taken from its file name.
app.MapGet("api/v1/products/{id}/version", (string id, HttpRequest request) =>
{
    var newest = Directory.Exists(releasesDir)
        ? Directory.GetFiles(releasesDir)
            .Select(file => (File: file, Match: Regex.Match(Path.GetFileName(file), @"(\d+(\.\d+){1,3})\.[^.]+$")))
            .Where(release => release.Match.Success)
            .MaxBy(release => Version.Parse(release.Match.Groups[1].Value))
        : default;
    if (newest.File is null)
        return Error(404, "not_found", $"No release of {id} is published.");

    var minimumPath = Path.Combine(releasesDir, "min-supported-version.txt");
    return Results.Json(new JsonObject
    {
        ["version"] = newest.Match.Groups[1].Value,
        ["min_supported_version"] = File.Exists(minimumPath) ? File.ReadAllText(minimumPath).Trim() : null,
        ["download_url"] = BaseUrl(request) + "releases/" + Uri.EscapeDataString(Path.GetFileName(newest.File)),
        ["sha256"] = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(newest.File))),
        ["release_notes"] = null
    });
});
app.MapGet("releases/{file}", (string file) => DataFile(releasesDir, file) is { } path
    ? Results.File(path, "application/octet-stream")
    : Results.NotFound());

// Counter-patches: the newest catalog in counter-patches/, by its "version", sent unsigned in the
// envelope that PatchCatalogService reads.
app.MapGet("api/v1/products/lordabex/counter-patches/manifest", (HttpRequest request) =>
{
    if (string.IsNullOrWhiteSpace(request.Headers["X-Capability-Key"]))
        return Error(401, "missing_capability_key", "A seat key is required.");

    var newest = Directory.Exists(counterPatchesDir)
        ? Directory.GetFiles(counterPatchesDir)
            .Select(file => (File: file, Catalog: JsonNode.Parse(File.ReadAllText(file))!))
            .MaxBy(catalog => Version.TryParse(CatalogField(catalog.Catalog, "version"), out var version) ? version : new Version())
        : default;
    if (newest.File is null)
        return Error(404, "not_found", "No counter-patch is published.");

    return Results.Json(new JsonObject
    {
        ["version"] = CatalogField(newest.Catalog, "version"),
        ["min_app_version"] = CatalogField(newest.Catalog, "min_app_version"),
        ["download_url"] = BaseUrl(request) + "counter-patches/" + Uri.EscapeDataString(Path.GetFileName(newest.File)),
        ["sha256"] = Convert.ToHexStringLower(SHA256.HashData(Envelope(newest.File)))
    });
});
app.MapGet("counter-patches/{file}", (string file) => DataFile(counterPatchesDir, file) is { } path
    ? Results.Bytes(Envelope(path), "application/json")
    : Results.NotFound());

// Telemetry: every posted payload is appended to telemetry-received.json.
app.MapPost("api/v1/telemetry/failures", async (HttpRequest request) =>
{
    JsonNode? payload;
    try
    {
        payload = await JsonNode.ParseAsync(request.Body);
    }
    catch (JsonException)
    {
        return Error(400, "invalid_payload", "The body is not JSON.");
    }
    lock (telemetryLock)
    {
        var received = File.Exists(telemetryPath) ? JsonNode.Parse(File.ReadAllText(telemetryPath))!.AsArray() : new JsonArray();
        received.Add(payload);
        Directory.CreateDirectory(dataDir);
        File.WriteAllText(telemetryPath, received.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }
    return Results.StatusCode(202);
});

app.Run();

static IResult Error(int status, string code, string message) =>
    Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, statusCode: status);

static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/";

/// <summary>A file directly in the folder, by its plain name, or null.</summary>
static string? DataFile(string dir, string name)
{
    var path = Path.Combine(dir, name);
    return Path.GetFileName(name) == name && File.Exists(path) ? path : null;
}

/// <summary>A catalog's version field; "1.0.0" when it is left out, as in PatchCatalog.</summary>
static string CatalogField(JsonNode catalog, string name) => catalog[name]?.GetValue<string>() ?? "1.0.0";

/// <summary>The same bytes every time for the same catalog file, so that the manifest's sha256 holds.</summary>
static byte[] Envelope(string catalogFile) => JsonSerializer.SerializeToUtf8Bytes(new JsonObject
{
    ["alg"] = "none",
    ["key_id"] = "none",
    ["payload_b64"] = Convert.ToBase64String(File.ReadAllBytes(catalogFile)),
    ["sig"] = ""
});

static string SourceDir([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;
