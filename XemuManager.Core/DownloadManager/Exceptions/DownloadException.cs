/*
 * A download that cannot go on, with the reason as a DownloadError.
 */
namespace XemuManager.Core.DownloadManager.Exceptions;

public enum DownloadError
{
    /// <summary>No such repository or release, or no file in it that fits.</summary>
    NotFound,
}

public class DownloadException(DownloadError error, string? message = null)
    : Exception(message ?? $"Download failed: {error}.")
{
    public DownloadError Error { get; } = error;
}
