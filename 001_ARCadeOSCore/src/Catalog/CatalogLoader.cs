/*
 * Turns catalog JSON, read from the assembly's embedded catalog.json resource or from a caller's
 * string, into an EmulatorCatalog. Both paths share one set of serializer options and one wrapper
 * type, and the EmulatorCatalog constructor then fills in import defaults.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Reflection;

namespace ARCadeOS.Core.Catalog;

/// <summary>Loads the shipped emulator+platform catalog from the embedded resource.</summary>
public static class CatalogLoader
{
    /// <summary>
    /// Snake-case naming binds keys such as "import_folder" to ImportFolder, and case-insensitive
    /// matching also accepts other key casing.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
    };

    private sealed class CatalogJson
    {
        public List<EmulatorDefinition> Emulators { get; set; } = new();
        public List<PlatformDefinition> Platforms { get; set; } = new();
    }

    public static EmulatorCatalog LoadBuiltin()
    {
        var asm = Assembly.GetExecutingAssembly();
        // First throws if no resource name ends in catalog.json, so the null check below only
        // guards the stream open.
        var name = asm.GetManifestResourceNames()
            .First(n => n.EndsWith("catalog.json", StringComparison.OrdinalIgnoreCase));
        using var stream = asm.GetManifestResourceStream(name)
            ?? throw new InvalidOperationException("Embedded catalog.json not found.");
        var parsed = JsonSerializer.Deserialize<CatalogJson>(stream, Options)
            ?? throw new InvalidOperationException("catalog.json failed to deserialize.");
        return new EmulatorCatalog(parsed.Emulators, parsed.Platforms);
    }

    public static EmulatorCatalog LoadFromJson(string json)
    {
        var parsed = JsonSerializer.Deserialize<CatalogJson>(json, Options)
            ?? throw new InvalidOperationException("catalog json failed to deserialize.");
        return new EmulatorCatalog(parsed.Emulators, parsed.Platforms);
    }
}
