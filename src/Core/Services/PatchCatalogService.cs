using System.Text;
using System.Text.Json;
using Lordabex.Core.Models;

namespace Lordabex.Core.Services;

/// <summary>
/// Holds the patch catalog: the base catalog shipped with the app, with any staged counter-patch
/// catalog merged over it. A merged patch replaces the base patch of the same id.
/// </summary>
public sealed class PatchCatalogService : IPatchCatalogService
{
    private readonly List<PatchDefinition> _patches = new();

    /// <summary>
    /// A relative path is taken from the app's own folder; either path separator is accepted.
    /// </summary>
    public void Load(string path)
    {
        var fullPath = Path.Combine(AppContext.BaseDirectory,
            path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
        var catalog = JsonSerializer.Deserialize(File.ReadAllText(fullPath), LordabexJsonContext.Default.PatchCatalog)
            ?? throw new InvalidDataException($"Empty patch catalog: {fullPath}");
        _patches.Clear();
        _patches.AddRange(catalog.Patches);
    }

    public IReadOnlyList<PatchDefinition> GetAll() => _patches.AsReadOnly();

    public PatchDefinition? GetById(string id) => _patches.FirstOrDefault(p => p.Id == id);

    /// <summary>
    /// The staged file is the downloaded CounterPatchEnvelope; its base64 payload is a
    /// PatchCatalog.
    /// </summary>
    public void MergeCounterPatches(string counterPatchPath)
    {
        var envelope = JsonSerializer.Deserialize(File.ReadAllText(counterPatchPath), LordabexJsonContext.Default.CounterPatchEnvelope)
            ?? throw new InvalidDataException("Empty counter-patch envelope.");
        var payload = Encoding.UTF8.GetString(Convert.FromBase64String(envelope.PayloadB64));
        var catalog = JsonSerializer.Deserialize(payload, LordabexJsonContext.Default.PatchCatalog)
            ?? throw new InvalidDataException("Empty counter-patch catalog.");

        foreach (var patch in catalog.Patches)
        {
            var index = _patches.FindIndex(p => p.Id == patch.Id);
            if (index >= 0)
                _patches[index] = patch;
            else
                _patches.Add(patch);
        }
    }
}
