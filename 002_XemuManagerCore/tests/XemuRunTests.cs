using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Options;
using XemuManager.Core.DownloadManager.Downloader;
using XemuManager.Core.DownloadManager.Exceptions;
using XemuManager.Core.DownloadManager.FileDownloader;
using XemuManager.Core.DownloadManager.ReleaseManager;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Xemu;
using XemuManager.Stubs;

namespace XemuManager.Core.Tests;

/// <summary>Installs from the stand-in release server and launches the stand-in emulator.</summary>
public class XemuRunTests : TestFiles
{
    public static readonly string StubXemu = Path.Combine(AppContext.BaseDirectory, "xemu");

    public static string LinuxAsset =>
        $"xemu-0.8.92-{(RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "aarch64" : "x86_64")}.AppImage";

    /// <summary>The stand-in server on a free loopback port, with a client whose base address is it.</summary>
    public static (ReleaseServer Server, HttpClient Http) Serve(string root)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return (new ReleaseServer(root, port), new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") });
    }

    public static XemuInstaller Installer(HttpClient http, string installDirectory, string repo = "xemu") =>
        new(new ReleaseDownloader(new GitHubReleaseManager(http), new HttpFileDownloader(http)), new GitHubReleaseManager(http),
            Options.Create(new XemuOptions { InstallDirectory = installDirectory, Release = { Owner = "xemu-project", Repo = repo } }));

    [Fact]
    public async Task InstallTakesTheNewestReleaseForThisComputer()
    {
        Directory.CreateDirectory(PathOf("releases", "xemu-project", "xemu", "v0.8.5"));
        File.Copy(StubXemu, WriteFile($"releases/xemu-project/xemu/v0.8.92/{LinuxAsset}", 0), true);
        WriteFile("releases/xemu-project/xemu/v0.8.92/xemu-win-x86_64-release.zip", 10);
        var (server, http) = Serve(PathOf("releases"));
        using var _ = server;
        var installer = Installer(http, PathOf("xemu"));
        Assert.Null(installer.InstalledVersion());

        await installer.InstallAsync();

        Assert.True(File.GetUnixFileMode(PathOf("xemu", "xemu")).HasFlag(UnixFileMode.UserExecute));
        Assert.Equal(File.ReadAllBytes(StubXemu), File.ReadAllBytes(PathOf("xemu", "xemu")));
        Assert.Equal("0.8.92", File.ReadAllText(PathOf("xemu", "version.txt")));
        Assert.Equal("0.8.92", installer.InstalledVersion());
        Assert.Equal("0.8.92", await installer.LatestVersionAsync());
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

        Assert.Equal(PathOf("win"), await downloader.DownloadAsync("o", "r", a => a.Name.EndsWith(".zip"), PathOf("win")));

        Assert.Equal(["xemu.exe"], Directory.GetFiles(PathOf("win")).Select(Path.GetFileName));
        await Assert.ThrowsAsync<DownloadException>(() => downloader.DownloadAsync("o", "r", a => false, PathOf("win")));
    }

    [Fact]
    public async Task RunnerLaunchesOneGameAndKeepsItsPlayRecord()
    {
        Directory.CreateDirectory(PathOf("xemu"));
        File.Copy(StubXemu, PathOf("xemu", "xemu"));
        File.SetUnixFileMode(PathOf("xemu", "xemu"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        var options = Options.Create(new XemuOptions { InstallDirectory = PathOf("xemu") });
        var profiles = new GameProfileStore(Database);
        var runner = new GameRunner(new XemuLauncher(options), new XemuConfig(options, Database), profiles);
        var global = XisoReader.Read(WriteImage("global.iso"))!;
        var own = XisoReader.Read(WriteImage("own.iso", titleId: 0x41430001))!;
        profiles.Save(new() { Key = GameProfileStore.KeyOf(own), UseGlobal = false,
            SettingsJson = GameProfileStore.ToJson(new GameSettings { SurfaceScale = 2 }) });

        var exit = runner.Start(global);
        Assert.True(runner.IsRunning);
        Assert.Throws<InvalidOperationException>(() => _ = runner.Start(own).Id);
        Assert.Equal(0, await exit);
        Assert.False(runner.IsRunning);
        var played = profiles.Load(GameProfileStore.KeyOf(global));
        Assert.NotNull(played.LastPlayedUtc);
        Assert.True(played.PlayedSeconds >= 1);
        Assert.True(File.Exists(PathOf("xemu", "xemu.toml")));
        Assert.False(Directory.Exists(PathOf("configs")));

        Assert.Equal(0, await runner.Start(own));
        Assert.Contains("surface_scale = 2", File.ReadAllText(PathOf("configs", "41430001-1.toml")));
    }
}
