namespace ARCadeOS.Core.Settings;

/// <summary>
/// Operator-chosen auto-update preferences (channel, auto-check, silent
/// download, install-on-exit), per docs/updates.md.
/// </summary>
public sealed class UpdateSettings
{
    public static readonly string[] Channels = { "stable", "beta", "dev" };

    public string SelectedChannel { get; set; } = "stable";
    public bool AutoCheckEnabled { get; set; } = true;
    public bool SilentDownloadEnabled { get; set; } = true;
    public bool InstallOnExitEnabled { get; set; } = true;

    /// <summary>Lowercased, whitespace-trimmed; unknown/empty → "stable".</summary>
    public static string Normalize(string? channel)
    {
        if (string.IsNullOrWhiteSpace(channel)) return "stable";
        var c = channel.Trim().ToLowerInvariant();
        // Only the exact listed names are accepted; for example " Beta " gives "beta" and
        // "nightly" gives "stable".
        return Array.IndexOf(Channels, c) >= 0 ? c : "stable";
    }
}
