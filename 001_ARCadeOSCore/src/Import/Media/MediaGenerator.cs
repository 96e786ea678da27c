namespace ARCadeOS.Core.Import.Media;

/// <summary>Runs the media processors registered for an emulator on one imported game.</summary>
public sealed class MediaGenerator
{
    private readonly List<IMediaProcessor> _processors = new()
    {
        new RetroArchMediaProcessor(),
        new VpxMediaProcessor(),
        new MameArtworkProcessor(),
    };

    /// <summary>True when at least one processor for <paramref name="emulatorId"/> made something.</summary>
    public bool Generate(string emulatorId, MediaContext ctx)
    {
        bool made = false;
        foreach (var p in _processors)
            if (string.Equals(p.EmulatorId, emulatorId, StringComparison.OrdinalIgnoreCase))
                made |= p.Generate(ctx);
        return made;
    }
}
