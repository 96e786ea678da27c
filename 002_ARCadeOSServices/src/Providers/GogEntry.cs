using System.Collections.Concurrent;
using Microsoft.Win32;

namespace ARCadeOS.Services.Providers;

/// <summary>An installed GOG game.</summary>
public sealed record GogEntry(string Id, string Name, string Exe, string LaunchCommand, string WorkingDir);
