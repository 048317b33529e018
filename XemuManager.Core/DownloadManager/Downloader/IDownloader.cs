/*
 * Contract for downloading from an owner's repository release into a directory; assetFilter
 * selects which GitHubAsset entries qualify, and cancellation and progress reporting are optional.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using XemuManager.Core.DownloadManager.FileDownloader;
using XemuManager.Core.DownloadManager.ReleaseManager;

namespace XemuManager.Core.DownloadManager.Downloader;

public interface IDownloader
{
    Task<string> DownloadAsync(
        string owner,
        string repo,
        Func<GitHubAsset, bool> assetFilter,
        string destinationDirectory,
        CancellationToken cancellationToken = default,
        IProgress<DownloadProgress>? progress = null);
}
