// Stand-in for the Windows registry (see Registry.cs): a key of one hive, read from and written to
// that hive's JSON file on every call. A hive file holds nested keys as
// { "keys": { name: key }, "values": { name: { "kind": RegistryValueKind, "data": value } } }.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Microsoft.Win32;

public sealed class RegistryKey : IDisposable
{
    private readonly string _hive;
    private readonly string[] _path;
    private readonly bool _writable;

    internal RegistryKey(string hive, string[] path, bool writable)
    {
        _hive = hive;
        _path = path;
        _writable = writable;
    }

    public string Name => string.Join('\\', [_hive, .. _path]);

    public RegistryKey? OpenSubKey(string name) => OpenSubKey(name, false);

    public RegistryKey? OpenSubKey(string name, bool writable)
    {
        var path = Combine(name);
        return Find(Load(), path) is null ? null : new RegistryKey(_hive, path, writable);
    }

    public RegistryKey CreateSubKey(string subkey) => CreateSubKey(subkey, true);

    public RegistryKey CreateSubKey(string subkey, bool writable)
    {
        CheckWritable();
        var path = Combine(subkey);
        var root = Load();
        var node = root;
        foreach (var part in path)
        {
            var keys = (JsonObject)node["keys"]!;
            var existing = Child(keys, part);
            if (existing is null)
            {
                existing = NewNode();
                keys[part] = existing;
            }
            node = existing;
        }
        Save(root);
        return new RegistryKey(_hive, path, writable);
    }

    /// <summary>
    /// Values stored as ExpandString come back unexpanded in this stub, while the real GetValue
    /// expands the environment variables in them by default.
    /// </summary>
    public object? GetValue(string? name)
    {
        var value = Child(Values(Find(Load(), _path)), name ?? string.Empty);
        if (value is null)
            return null;
        var data = value["data"]!;
        return Enum.Parse<RegistryValueKind>((string)value["kind"]!) switch
        {
            RegistryValueKind.DWord => data.GetValue<int>(),
            RegistryValueKind.QWord => data.GetValue<long>(),
            RegistryValueKind.Binary => Convert.FromBase64String(data.GetValue<string>()),
            RegistryValueKind.MultiString => data.AsArray().Select(s => s!.GetValue<string>()).ToArray(),
            _ => data.GetValue<string>()
        };
    }

    /// <summary>
    /// A long is stored as QWord here, whereas the real SetValue without a kind stores anything
    /// other than an int, a byte array or a string array as a String.
    /// </summary>
    public void SetValue(string? name, object value) => SetValue(name, value, value switch
    {
        int => RegistryValueKind.DWord,
        long => RegistryValueKind.QWord,
        byte[] => RegistryValueKind.Binary,
        string[] => RegistryValueKind.MultiString,
        _ => RegistryValueKind.String
    });

    public void SetValue(string? name, object value, RegistryValueKind valueKind)
    {
        CheckWritable();
        JsonNode data = valueKind switch
        {
            RegistryValueKind.DWord => JsonValue.Create(Convert.ToInt32(value)),
            RegistryValueKind.QWord => JsonValue.Create(Convert.ToInt64(value)),
            RegistryValueKind.Binary => JsonValue.Create(Convert.ToBase64String((byte[])value)),
            RegistryValueKind.MultiString => new JsonArray(((string[])value).Select(s => (JsonNode?)JsonValue.Create(s)).ToArray()),
            _ => JsonValue.Create(value.ToString() ?? string.Empty)
        };
        var root = Load();
        var values = Values(Find(root, _path)) ?? throw new IOException($"Key deleted: {Name}");
        Remove(values, name ?? string.Empty);
        values[name ?? string.Empty] = new JsonObject { ["kind"] = valueKind.ToString(), ["data"] = data };
        Save(root);
    }

    public string[] GetValueNames() => Values(Find(Load(), _path))?.Select(v => v.Key).ToArray() ?? [];

    public string[] GetSubKeyNames() => Keys(Find(Load(), _path))?.Select(k => k.Key).ToArray() ?? [];

    public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
    {
        CheckWritable();
        var path = Combine(subkey);
        var root = Load();
        var parent = Keys(Find(root, path[..^1]));
        if (parent is null || !Remove(parent, path[^1]))
        {
            if (throwOnMissingSubKey)
                throw new ArgumentException($"Subkey not found: {subkey}");
            return;
        }
        Save(root);
    }

    /// <summary>
    /// Close and Dispose do nothing in this stub, so the key keeps working afterwards; the real key
    /// releases its registry handle, and later calls on it throw ObjectDisposedException.
    /// </summary>
    public void Close() { }

    public void Dispose() { }

    private void CheckWritable()
    {
        if (!_writable)
            throw new UnauthorizedAccessException($"Cannot write to the registry key {Name}: it was opened read-only.");
    }

    private string[] Combine(string subkey) =>
        [.. _path, .. subkey.Split('\\', StringSplitOptions.RemoveEmptyEntries)];

    private static JsonObject NewNode() => new() { ["keys"] = new JsonObject(), ["values"] = new JsonObject() };

    private static JsonObject? Keys(JsonObject? node) => node?["keys"] as JsonObject;

    private static JsonObject? Values(JsonObject? node) => node?["values"] as JsonObject;

    private static JsonObject? Child(JsonObject? parent, string name) =>
        parent?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value as JsonObject;

    private static bool Remove(JsonObject parent, string name)
    {
        var match = parent.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Key;
        return match is not null && parent.Remove(match);
    }

    private static JsonObject? Find(JsonObject root, IEnumerable<string> path)
    {
        JsonObject? node = root;
        foreach (var part in path)
            node = Child(Keys(node), part);
        return node;
    }

    private string HivePath()
    {
        var dir = Environment.GetEnvironmentVariable("LORDABEX_REGISTRY_DIR");
        if (string.IsNullOrEmpty(dir))
            dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "windows-registry");
        return Path.Combine(dir, _hive + ".json");
    }

    private JsonObject Load()
    {
        var file = HivePath();
        return File.Exists(file) ? (JsonObject)JsonNode.Parse(File.ReadAllText(file))! : NewNode();
    }

    private void Save(JsonObject root)
    {
        var file = HivePath();
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }
}
