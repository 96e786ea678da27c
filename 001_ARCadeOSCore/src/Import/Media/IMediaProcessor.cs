namespace ARCadeOS.Core.Import.Media;

/// <summary>
/// Generates an emulator's own per-ROM config/metadata files for one imported
/// game. Which processor(s) run for a platform is the emulator's business,
/// not the pipeline's.
/// </summary>
public interface IMediaProcessor
{
    string EmulatorId { get; }
    /// <summary>
    /// Returns whether the files were generated for the game in the given context.
    /// </summary>
    bool Generate(MediaContext ctx);
}
