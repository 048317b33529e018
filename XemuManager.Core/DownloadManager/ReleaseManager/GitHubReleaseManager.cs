/*
 * Asks the release API for a repository's newest release, relative to the client's base address,
 * and keeps only the assets that pass the filter. A repository without releases answers 404, which
 * becomes a DownloadException.
 */
using System.Net;
using System.Net.Http.Json;
using XemuManager.Core.DownloadManager.Exceptions;

namespace XemuManager.Core.DownloadManager.ReleaseManager;

public class GitHubReleaseManager(HttpClient http) : IGitHubReleaseManager
{
    public async Task<GitHubRelease> GetLatestReleaseAsync(
        string owner,
        string repo,
        Func<GitHubAsset, bool>? filter = null,
        CancellationToken cancellationToken = default)
    {
        using var response = await http.GetAsync(
            $"repos/{Uri.EscapeDataString(owner)}/{Uri.EscapeDataString(repo)}/releases/latest", cancellationToken);
        if (response.StatusCode == HttpStatusCode.NotFound)
            throw new DownloadException(DownloadError.NotFound, $"{owner}/{repo} has no release.");
        response.EnsureSuccessStatusCode();

        var release = await response.Content.ReadFromJsonAsync<GitHubRelease>(cancellationToken)
            ?? throw new DownloadException(DownloadError.NotFound, $"{owner}/{repo} has no release.");
        return filter is null ? release : release with { Assets = release.Assets.Where(filter).ToList() };
    }
}
