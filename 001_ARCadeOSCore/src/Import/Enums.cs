/*
 * Enumerations for per-game import outcome, processing stage, artwork completeness and eligibility
 * status.
 */
namespace ARCadeOS.Core.Import;

public enum ImportOutcome
{
    Imported,
    Skipped,
    Failed,
    Duplicate,
}

public enum ImportStage
{
    Copying,
    Metadata,
    Media,
    Artwork,
    Done,
}

public enum ImportArtStatus
{
    None,
    Partial,
    Full,
}

public enum Eligibility
{
    Scanning,
    NeedsReview,
    Ready,
    MissingEmulator,
    MetadataFound,
    MetadataFailed,
    Duplicate,
    Error,
    ImportComplete,
}
