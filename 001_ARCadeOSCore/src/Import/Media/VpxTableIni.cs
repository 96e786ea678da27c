/*
 * Seeds a default per-table ini next to a .vpx file, never replacing one that exists; Backfill
 * applies this across a list of paths and counts how many were created.
 */
namespace ARCadeOS.Core.Import.Media;

public static class VpxTableIni
{
    public const string Template =
        "[Player]\r\n" +
        "BallTrail = 0\r\n" +
        "BallTrailStrength = 0.461961\r\n" +
        "AlphaRampAccuracy = 10\r\n" +
        "OverrideTableEmissionScale = 0\r\n" +
        "\r\n" +
        "[TableOverride]\r\n" +
        "ViewDTMode = 2\r\n" +
        "ViewDTScaleX = 1.230364\r\n" +
        "ViewDTScaleY = 1.063221\r\n" +
        "ViewDTScaleZ = 1.010504\r\n" +
        "ViewDTRotation = 0.000000\r\n" +
        "ViewDTHOfs = 0.539067\r\n" +
        "ViewDTVOfs = -45.074804\r\n" +
        "ViewDTWindowTop = 254.641785\r\n" +
        "ViewDTWindowBot = 133.174903\r\n";

    public static bool SeedIfMissing(string vpxPath)
    {
        if (string.IsNullOrEmpty(vpxPath)) return false;
        // The ini shares the table's path and name, so Tables/Foo.vpx gives Tables/Foo.ini.
        string ini = System.IO.Path.ChangeExtension(vpxPath, ".ini");
        try
        {
            // Returns false both when the ini already exists and when the table itself is missing,
            // so only a real table with no ini is seeded.
            if (System.IO.File.Exists(ini) || !System.IO.File.Exists(vpxPath)) return false;
            System.IO.File.WriteAllText(ini, Template);
            return true;
        }
        catch { return false; }
    }

    public static int Backfill(System.Collections.Generic.IEnumerable<string> filePaths)
    {
        int seeded = 0;
        foreach (string f in filePaths)
            if (!string.IsNullOrEmpty(f) && f.EndsWith(".vpx", System.StringComparison.OrdinalIgnoreCase) && SeedIfMissing(f)) seeded++;
        return seeded;
    }
}
