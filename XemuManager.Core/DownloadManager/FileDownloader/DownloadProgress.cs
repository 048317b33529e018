/*
 * How far a download has come: the bytes received so far and, when the server tells, how many
 * there are in all.
 */
namespace XemuManager.Core.DownloadManager.FileDownloader;

public record DownloadProgress(long BytesReceived, long? TotalBytes);
