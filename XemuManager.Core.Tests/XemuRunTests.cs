/*
 * Runs install, download and launch against a loopback release server and the emulator program
 * copied from the test output. The folders under releases are laid out as owner/repo/tag/asset,
 * and each test disposes its server when done.
 */
using System.IO.Compression;
using Microsoft.Extensions.Options;
using XemuManager.Core.DownloadManager.Downloader;
using XemuManager.Core.DownloadManager.Exceptions;
using XemuManager.Core.DownloadManager.FileDownloader;
using XemuManager.Core.DownloadManager.ReleaseManager;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Xemu;

namespace XemuManager.Core.Tests;

/// <summary>Installs from the stand-in release server and launches the stand-in emulator.</summary>
public class XemuRunTests : TestFiles
{
    [Fact]
    public async Task InstallTakesTheNewestReleaseForThisComputer()
    {
        // An older tag holds no files, and a newer one holds this computer's Linux AppImage and a
        // Windows zip. The newer tag must win.
        Directory.CreateDirectory(PathOf("releases", "xemu-project", "xemu", "v0.8.5"));
        // The AppImage's content is the emulator program, so the installed file can be compared
        // byte for byte.
        File.Copy(StubXemu, WriteFile($"releases/xemu-project/xemu/v0.8.92/{LinuxAsset}", 0), true);
        WriteFile("releases/xemu-project/xemu/v0.8.92/xemu-win-x86_64-release.zip", 10);
        var (server, http) = Serve(PathOf("releases"));
        using var _ = server;
        var installer = Installer(http, PathOf("xemu"));
        Assert.Null(installer.InstalledVersion());

        await installer.InstallAsync();

        Assert.True(File.GetUnixFileMode(PathOf("xemu", "xemu")).HasFlag(UnixFileMode.UserExecute));
        Assert.Equal(File.ReadAllBytes(StubXemu), File.ReadAllBytes(PathOf("xemu", "xemu")));
        // The version record holds the tag without its leading v.
        Assert.Equal("0.8.92", File.ReadAllText(PathOf("xemu", "version.txt")));
        Assert.Equal("0.8.92", installer.InstalledVersion());
        Assert.Equal("0.8.92", await installer.LatestVersionAsync());
        // A repository with no releases ends in a DownloadException.
        await Assert.ThrowsAsync<DownloadException>(() => Installer(http, PathOf("other"), "nothing").InstallAsync());
    }

    [Fact]
    public async Task DownloaderUnpacksAZip()
    {
        Directory.CreateDirectory(PathOf("releases", "o", "r", "v1"));
        using (var zip = ZipFile.Open(PathOf("releases", "o", "r", "v1", "xemu-win-x86_64-release.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("xemu.exe").Open())) writer.Write("exe");
        var (server, http) = Serve(PathOf("releases"));
        using var _ = server;
        var downloader = new ReleaseDownloader(new GitHubReleaseManager(http), new HttpFileDownloader(http));

        // The zip is unpacked into the target folder and then deleted, so only xemu.exe is left
        // there.
        Assert.Equal(PathOf("win"), await downloader.DownloadAsync("o", "r", a => a.Name.EndsWith(".zip"), PathOf("win")));

        Assert.Equal(["xemu.exe"], Directory.GetFiles(PathOf("win")).Select(Path.GetFileName));
        // A filter that passes no asset leaves nothing to download, so the call throws.
        await Assert.ThrowsAsync<DownloadException>(() => downloader.DownloadAsync("o", "r", a => false, PathOf("win")));
    }

    [Fact]
    public async Task RunnerLaunchesOneGameAndKeepsItsPlayRecord()
    {
        InstallStub(PathOf("xemu"));
        var options = Options.Create(new XemuOptions { InstallDirectory = PathOf("xemu") });
        var profiles = new GameProfileStore(Database);
        var runner = new GameRunner(new XemuLauncher(options), new XemuConfig(options, Database), profiles);
        var global = XisoReader.Read(WriteImage("global.iso"))!;
        var own = XisoReader.Read(WriteImage("own.iso", titleId: 0x41430001))!;
        profiles.Save(new() { Key = GameProfileStore.KeyOf(own), UseGlobal = false,
            SettingsJson = GameProfileStore.ToJson(new GameSettings { SurfaceScale = 2 }) });

        var exit = runner.Start(global);
        Assert.True(runner.IsRunning);
        // A second Start while the first game is still running is refused.
        Assert.Throws<InvalidOperationException>(() => _ = runner.Start(own).Id);
        // Awaiting the task returned by Start gives the emulator's exit code. After that the
        // runner is idle and the play record is stored.
        Assert.Equal(0, await exit);
        Assert.False(runner.IsRunning);
        var played = profiles.Load(GameProfileStore.KeyOf(global));
        Assert.NotNull(played.LastPlayedUtc);
        Assert.True(played.PlayedSeconds >= 1);
        Assert.True(File.Exists(PathOf("xemu", "xemu.toml")));
        // A game on global settings writes only the global xemu.toml. The configs folder appears
        // only for a game with its own settings.
        Assert.False(Directory.Exists(PathOf("configs")));

        Assert.Equal(0, await runner.Start(own));
        // The per-game file is named by its key: title id 41430001 and disc 1.
        Assert.Contains("surface_scale = 2", File.ReadAllText(PathOf("configs", "41430001-1.toml")));
    }
}
