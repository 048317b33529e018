/*
 * Contract for downloading one URI to a destination path, with optional cancellation and
 * DownloadProgress reporting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace XemuManager.Core.DownloadManager.FileDownloader;

public interface IFileDownloader
{
    Task DownloadFileAsync(
        Uri uri,
        string destinationPath,
        CancellationToken cancellationToken = default,
        IProgress<DownloadProgress>? progress = null);
}
