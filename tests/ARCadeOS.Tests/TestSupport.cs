using System.Net;
using System.Net.Sockets;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ARCadeOS.Tests;

/// <summary>
/// A temporary folder per test, with the per-user data folder (XDG_DATA_HOME) pointed inside it.
/// Tests run one at a time because that variable is process-wide.
/// </summary>
public abstract class Sandboxed : IDisposable
{
    protected readonly string Root = Directory.CreateTempSubdirectory("arcadeos-test-").FullName;

    protected Sandboxed() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", P("xdg"));

    protected string P(params string[] parts) => Path.Combine(new[] { Root }.Concat(parts).ToArray());

    /// <summary>Writes a file under Root, creating its folder, and returns its full path.</summary>
    protected string Write(string relative, string content = "x")
    {
        string path = P(relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        try { Directory.Delete(Root, true); } catch { }
    }
}

/// <summary>Answers every request of an HttpClient the way a test's server would.</summary>
public sealed class FakeHandler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
{
    public List<string> Urls { get; } = new();

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancel)
    {
        Urls.Add(request.RequestUri!.ToString());
        return Task.FromResult(answer(request));
    }

    public static HttpResponseMessage Ok(byte[] body) => new(HttpStatusCode.OK) { Content = new ByteArrayContent(body) };
}

/// <summary>A small HTTP server on 127.0.0.1 serving fixed files by path; any other path is a 404.</summary>
public sealed class LocalServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public string BaseUrl { get; }

    public LocalServer(Dictionary<string, byte[]> files)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        Task.Run(() =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                if (files.TryGetValue(ctx.Request.Url!.AbsolutePath.TrimStart('/'), out var body))
                    ctx.Response.OutputStream.Write(body);
                else
                    ctx.Response.StatusCode = 404;
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}
