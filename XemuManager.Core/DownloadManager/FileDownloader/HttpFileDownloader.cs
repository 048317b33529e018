/*
 * Streams one address into a file, reporting the bytes as they arrive; an error status fails the
 * download before the file is created.
 */
namespace XemuManager.Core.DownloadManager.FileDownloader;

public class HttpFileDownloader(HttpClient http) : IFileDownloader
{
    public async Task DownloadFileAsync(
        Uri uri,
        string destinationPath,
        CancellationToken cancellationToken = default,
        IProgress<DownloadProgress>? progress = null)
    {
        using var response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();
        long? total = response.Content.Headers.ContentLength;

        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
        await using var target = File.Create(destinationPath);
        var buffer = new byte[81920];
        long received = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
            received += read;
            progress?.Report(new DownloadProgress(received, total));
        }
    }
}
