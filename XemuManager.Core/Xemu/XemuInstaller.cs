/*
 * Installs the emulator from a GitHub release feed and records the installed version beside it.
 * InstallAsync first asks for the latest tag, then downloads the asset whose name matches the
 * platform pattern. It renames that asset to the platform's executable name and writes the tag to
 * version.txt. InstalledVersion reads that record back, provided the executable exists.
 */
using Microsoft.Extensions.Options;
using System.Text.RegularExpressions;
using XemuManager.Core.DownloadManager.Downloader;
using XemuManager.Core.DownloadManager.Exceptions;
using XemuManager.Core.DownloadManager.FileDownloader;
using XemuManager.Core.DownloadManager.ReleaseManager;

namespace XemuManager.Core.Xemu;

/// <summary>
/// Installs xemu from the configured GitHub releases and records which version is installed.
/// </summary>
public class XemuInstaller(IDownloader downloader, IGitHubReleaseManager releases, IOptions<XemuOptions> options)
{
    public string InstallDirectory => _options.InstallDirectory;

    private readonly IDownloader _downloader = downloader;
    private readonly IGitHubReleaseManager releases = releases;
    private readonly XemuOptions _options = options.Value;

    private string VersionFile => Path.Combine(InstallDirectory, "version.txt");

    public string? InstalledVersion()
    {
        // No executable means not installed, even if a version file remains.
        if (!File.Exists(Path.Combine(InstallDirectory, XemuPlatform.Current.Executable)))
            return null;

        if (!File.Exists(VersionFile))
            return "unknown version";

        return File.ReadAllText(VersionFile).Trim();
    }

    // The newest release's tag, without a leading 'v'.
    public async Task<string> LatestVersionAsync(CancellationToken cancellationToken = default) =>
        (await releases.GetLatestReleaseAsync(_options.Release.Owner, _options.Release.Repo, null, cancellationToken)
            ?? throw new DownloadException(DownloadError.NotFound)).TagName.TrimStart('v');

    public async Task<string> InstallAsync(
        CancellationToken cancellationToken = default,
        IProgress<DownloadProgress>? progress = null)
    {
        XemuPlatform platform = XemuPlatform.Current;
        // Case-insensitive, and used twice: to pick the asset to download and to find it on disk
        // for the rename.
        Regex assetRegex = new(platform.AssetPattern, RegexOptions.IgnoreCase);

        string version = await LatestVersionAsync(cancellationToken);

        string installDirectory = await _downloader.DownloadAsync(
            _options.Release.Owner,
            _options.Release.Repo,
            asset => assetRegex.IsMatch(asset.Name),
            _options.InstallDirectory,
            cancellationToken,
            progress);

        RenameToExecutable(installDirectory, platform, assetRegex);
        // Written only after download and rename succeed, so a failed install leaves the previous
        // record unchanged.
        await File.WriteAllTextAsync(VersionFile, version, cancellationToken);

        return installDirectory;
    }

    // The downloaded asset is renamed to the executable name the platform launches.
    private static void RenameToExecutable(string installDirectory, XemuPlatform platform, Regex assetRegex)
    {
        // The first file whose name matches is taken; IsMatch also matches part of a name unless
        // the pattern is anchored.
        string? download = Directory.EnumerateFiles(installDirectory)
            .FirstOrDefault(path => assetRegex.IsMatch(Path.GetFileName(path)));

        if (download is null)
            return;

        // Overwriting replaces an executable left by an earlier install.
        string executable = Path.Combine(installDirectory, platform.Executable);
        File.Move(download, executable, overwrite: true);
        // A downloaded file has no run bit, and outside Windows the launch needs it.
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(executable, File.GetUnixFileMode(executable)
                | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
    }
}
