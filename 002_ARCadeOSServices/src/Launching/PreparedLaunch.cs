namespace ARCadeOS.Services.Launching;

/// <summary>A fully-resolved launch: which executable, its arguments, working directory, and a
/// success flag.</summary>
public sealed record PreparedLaunch(string Program, IReadOnlyList<string> Args,
                                    string WorkingDir, bool Windowed,
                                    bool Valid, string Error = "")
{
    /// <summary>
    /// Failed launch: empty program, arguments and working dir, not windowed; only Error carries
    /// information.
    /// </summary>
    public static PreparedLaunch Invalid(string error) => new("", Array.Empty<string>(), "", false, false, error);
}
