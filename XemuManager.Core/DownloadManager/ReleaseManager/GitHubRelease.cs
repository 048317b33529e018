/*
 * A release as the release API answers it: its tag and the files attached to it, read from the
 * JSON's own field names.
 */
using System.Text.Json.Serialization;

namespace XemuManager.Core.DownloadManager.ReleaseManager;

public record GitHubRelease(
    [property: JsonPropertyName("tag_name")] string TagName,
    [property: JsonPropertyName("assets")] List<GitHubAsset> Assets);

public record GitHubAsset(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("browser_download_url")] Uri BrowserDownloadUrl,
    [property: JsonPropertyName("size")] long Size);
