/*
 * Downloads the first asset of a repository's newest release that passes the filter into a
 * folder. A zip is unpacked there and removed, so the folder holds what it contained.
 */
using System.IO.Compression;
using XemuManager.Core.DownloadManager.Exceptions;
using XemuManager.Core.DownloadManager.FileDownloader;
using XemuManager.Core.DownloadManager.ReleaseManager;

namespace XemuManager.Core.DownloadManager.Downloader;

public class ReleaseDownloader(IGitHubReleaseManager releases, IFileDownloader files) : IDownloader
{
    public async Task<string> DownloadAsync(
        string owner,
        string repo,
        Func<GitHubAsset, bool> assetFilter,
        string destinationDirectory,
        CancellationToken cancellationToken = default,
        IProgress<DownloadProgress>? progress = null)
    {
        var release = await releases.GetLatestReleaseAsync(owner, repo, assetFilter, cancellationToken);
        var asset = release.Assets.FirstOrDefault()
            ?? throw new DownloadException(DownloadError.NotFound, $"{owner}/{repo} {release.TagName} has no file for this computer.");

        Directory.CreateDirectory(destinationDirectory);
        var path = Path.Combine(destinationDirectory, Path.GetFileName(asset.Name));
        await files.DownloadFileAsync(asset.BrowserDownloadUrl, path, cancellationToken, progress);

        if (Path.GetExtension(path).Equals(".zip", StringComparison.OrdinalIgnoreCase))
        {
            ZipFile.ExtractToDirectory(path, destinationDirectory, overwriteFiles: true);
            File.Delete(path);
        }
        return destinationDirectory;
    }
}
