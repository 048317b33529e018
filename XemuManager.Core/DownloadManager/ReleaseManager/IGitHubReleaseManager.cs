/*
 * Contract for fetching the newest release of a hosted project by owner and repository, with an
 * optional predicate over its assets.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;

namespace XemuManager.Core.DownloadManager.ReleaseManager;

public interface IGitHubReleaseManager
{
    Task<GitHubRelease> GetLatestReleaseAsync(
        string owner,
        string repo,
        Func<GitHubAsset, bool>? filter = null,
        CancellationToken cancellationToken = default);
}
