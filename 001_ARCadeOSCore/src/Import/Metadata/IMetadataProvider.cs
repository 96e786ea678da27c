namespace ARCadeOS.Core.Import.Metadata;

/// <summary>
/// An ordered, swappable source of title / year / manufacturer / publisher /
/// developer / genre data for one platform. The pipeline never knows which
/// concrete API answered - only that one of these returned a MetadataResult.
/// </summary>
public interface IMetadataProvider
{
    /// <summary>Stable id shown in the import report ("launchbox", "manual").</summary>
    string Id { get; }

    /// <summary>
    /// False means this provider has nothing to contact (no credentials,
    /// no DAT installed for the platform, ...) - checked before Lookup is
    /// ever called so an empty provider slot costs nothing.
    /// </summary>
    bool IsConfigured { get; }

    /// <summary>
    /// Returns null when nothing was found, so the pipeline can try the next provider in order.
    /// </summary>
    MetadataResult? Lookup(DetectedGame game, CancellationToken cancel = default);
}
