namespace ARCadeOS.Core.Netplay;

/// <summary>
/// Netplay room LIST entry parsed from the lobby.libretro.com host list.
/// A missing field leaves the member at its default.
/// </summary>
public sealed class NetplayRoom
{
    public string Username { get; set; } = "";
    public string GameName { get; set; } = "";
    public string GameCrc { get; set; } = "";
    public string CoreName { get; set; } = "";
    public string CoreVersion { get; set; } = "";
    public int Port { get; set; }
    public string Ip { get; set; } = "";
    public string MitmIp { get; set; } = "";
    public int MitmPort { get; set; }
    public bool HasPassword { get; set; }
    public bool IsRelay { get; set; }
    public string Country { get; set; } = "";

    /// <summary>
    /// <see cref="MitmIp"/> / <see cref="MitmPort"/> for a relay room when the
    /// host supplied one; otherwise <see cref="Ip"/> and <c>Port</c> (Port==0
    /// falling back to RetroArch's own default 55435).
    /// </summary>
    public string ConnectHost => IsRelay && !string.IsNullOrEmpty(MitmIp) ? MitmIp : Ip;

    /// <summary>
    /// Relay rooms use the relay port only when it is positive; otherwise the host port is used,
    /// and 0 becomes NetplayService.DefaultPort.
    /// </summary>
    public int ConnectPort => IsRelay && MitmPort > 0 ? MitmPort : (Port > 0 ? Port : NetplayService.DefaultPort);
}
