using System.IO;

namespace ARCadeOS.Core.Import;

/// <summary>One scanned ROM, ready for review. Pure data: the source file,
/// detection results, metadata and the user's choices.</summary>
public sealed class DetectedGame
{
    // source
    public string SourcePath = "";
    public string FileName = "";                 // display name (no path)
    public string Extension = "";
    public long SizeBytes;
    public string Sha1 = "";

    // platform detection
    public string PlatformId = "";
    public double PlatformConfidence;
    public string PlatformReason = "";

    // emulator detection
    public string EmulatorId = "";
    public bool EmulatorAvailable;

    // metadata
    public MetadataResult Metadata = new();
    /// <summary>
    /// Index into Metadata.Artwork. Keep it in range whenever Artwork changes.
    /// </summary>
    public int SelectedArtworkIndex = -1;        // -1 = no artwork picked

    // derived
    public string DetectedTitle = "";
    public string TitleOverride = "";            // user-edited
    /// <summary>
    /// A non-empty override always wins over the detected title.
    /// </summary>
    public string EffectiveTitle => TitleOverride.Length > 0 ? TitleOverride : DetectedTitle;

    public string MediaLookupName = "";
    /// <summary>
    /// Key used by LocalMediaResolver to find files named after the ROM, e.g. "pacman.zip" gives
    /// "pacman".
    /// </summary>
    public string RomShortName => Path.GetFileNameWithoutExtension(FileName);
    public Eligibility Status;
    public bool Vertical;

    // user choices
    public bool SelectedForImport = true;

    public string StatusMessage = "";
    public bool FromImportFolder;                 // came from the local import folder.
    public string ImportMediaDir = "";
}
