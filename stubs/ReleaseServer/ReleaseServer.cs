/*
 * Stand-in for GitHub's release server, for runs and tests on this machine: it serves
 * /repos/{owner}/{repo}/releases/latest and the release files from a folder laid out as
 * <root>/<owner>/<repo>/<tag>/<asset files>, the newest tag being the last by name, and answers
 * 404 for a repository it doesn't hold. Start it with: dotnet run --project stubs/ReleaseServer --
 * <root> <port>
 */
using System.Net;
using System.Text.Json;

namespace XemuManager.Stubs;

/// <summary>
/// Listens on loopback from construction until disposal and answers requests one at a time on a
/// background task. A path with an empty, dot or backslash segment, or one that matches no route,
/// gets 404.
/// </summary>
public sealed class ReleaseServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _root;
    private readonly string _address;

    public ReleaseServer(string root, int port)
    {
        _root = Path.GetFullPath(root);
        _address = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(_address);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public static void Main(string[] args)
    {
        using var server = new ReleaseServer(args[0], int.Parse(args[1]));
        Console.WriteLine($"Serving the releases in {args[0]} at http://127.0.0.1:{args[1]}/ until Enter or end of input.");
        Console.ReadLine();
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { return; }
            try { await AnswerAsync(context); }
            catch (Exception e) when (e is IOException or HttpListenerException) { }
            finally { context.Response.Close(); }
        }
    }

    private async Task AnswerAsync(HttpListenerContext context)
    {
        var parts = context.Request.Url!.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        var response = context.Response;
        if (parts.Any(part => part is "" or "." or ".." || part.Contains('\\')))
            response.StatusCode = 404;
        // /repos/{owner}/{repo}/releases/latest
        else if (parts is ["repos", var owner, var repo, "releases", "latest"] && Latest(owner, repo) is { } tag)
        {
            var assets = Directory.EnumerateFiles(tag).Order().Select(file => new
            {
                name = Path.GetFileName(file),
                size = new FileInfo(file).Length,
                browser_download_url = $"{_address}{owner}/{repo}/releases/download/{Path.GetFileName(tag)}/{Path.GetFileName(file)}",
            });
            // Unlike GitHub's response, which has many more fields, this body carries only the tag
            // name and each asset's name, size and download link.
            var json = JsonSerializer.SerializeToUtf8Bytes(new { tag_name = Path.GetFileName(tag), assets });
            response.ContentType = "application/json";
            response.ContentLength64 = json.Length;
            await response.OutputStream.WriteAsync(json);
        }
        // /{owner}/{repo}/releases/download/{tag}/{name}
        else if (parts is [var o, var r, "releases", "download", var t, var name] && File.Exists(Path.Combine(_root, o, r, t, name)))
        {
            await using var file = File.OpenRead(Path.Combine(_root, o, r, t, name));
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = file.Length;
            await file.CopyToAsync(response.OutputStream);
        }
        else
            response.StatusCode = 404;
    }

    private string? Latest(string owner, string repo)
    {
        var folder = Path.Combine(_root, owner, repo);
        return Directory.Exists(folder) ? Directory.EnumerateDirectories(folder).Order(StringComparer.Ordinal).LastOrDefault() : null;
    }

    public void Dispose() => _listener.Close();
}
