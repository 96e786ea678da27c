namespace ARCadeOS.Core.Settings;

/// <summary>
/// Global Online Netplay defaults (persisted under "netplay" in settings.json).
/// </summary>
public sealed class NetplaySettings
{
    /// <summary>Netplay input-sync window, in frames, for every host and join.</summary>
    public int SyncFrames { get; set; }

    public string Nickname { get; set; } = "";
    /// <summary>Hosted banners use the ARCade OS relay — never a manual
    /// public IP, no port-forwarding fallback (banner-verification.md).</summary>
    public bool UseRelay { get; set; } = true;
    public string RelayRegion { get; set; } = "nyc";
    /// <summary>
    /// The same default port NetplayRoom.ConnectPort falls back to.
    /// </summary>
    public int Port { get; set; } = Netplay.NetplayService.DefaultPort;
    public bool PublicAnnounce { get; set; } = true;
}
