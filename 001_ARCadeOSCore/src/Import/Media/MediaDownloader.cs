namespace ARCadeOS.Core.Import.Media;

/// <summary>The importer's default download: an HTTP GET straight into a file.</summary>
public static class MediaDownloader
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>True when the file was written; a failed download leaves no partial file behind.</summary>
    public static bool DownloadToFile(string url, string dest)
    {
        string tmp = dest + ".part";
        try
        {
            using var resp = Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
            if (!resp.IsSuccessStatusCode) return false;
            using (var src = resp.Content.ReadAsStream())
            using (var dst = System.IO.File.Create(tmp)) src.CopyTo(dst);
            System.IO.File.Move(tmp, dest, overwrite: true);
            return true;
        }
        catch
        {
            try { System.IO.File.Delete(tmp); } catch { }
            return false;
        }
    }
}
