/*
 * Base class for the tests: each instance gets its own temporary Root, a lazily created library
 * database inside it, and helpers that write blank files or minimal Xbox disc images there. Static
 * helpers start the release server on a free loopback port, install the emulator program from the
 * test output folder and build an installer over one HttpClient. Dispose clears SQLite's pools
 * before deleting Root.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.Options;
using XemuManager.Core.DownloadManager.Downloader;
using XemuManager.Core.DownloadManager.FileDownloader;
using XemuManager.Core.DownloadManager.ReleaseManager;
using XemuManager.Core.Xemu;
using XemuManager.Stubs;
using XemuManager.Core.LibraryManager;

namespace XemuManager.Core.Tests;

/// <summary>
/// A temporary folder per test, with the library database and disc images inside, and the
/// stand-in emulator and release server.
/// </summary>
public class TestFiles : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("xemumanager-").FullName;

    private LibraryDatabase? _database;
    /// <summary>
    /// The database is created on first access, so a test can place files under data before it
    /// opens.
    /// </summary>
    public LibraryDatabase Database => _database ??= new LibraryDatabase(Path.Combine(Root, "data", "xemumanager.db"));

    public string PathOf(params string[] parts) => Path.Combine([Root, .. parts]);

    public string WriteFile(string name, int length)
    {
        var path = PathOf(name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, new byte[length]);
        return path;
    }

    /// <summary>
    /// An Xbox disc image whose game partition starts at <paramref name="partition"/>: the volume
    /// descriptor, a root directory of two entries ("Media" with "default.xbe" as its left child)
    /// and an executable with a certificate.
    /// </summary>
    public string WriteImage(string name, uint titleId = 0x4D530004, string title = "Test Game",
        uint disc = 1, long partition = 0, uint region = 1, uint version = 0x100)
    {
        var path = PathOf(name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var file = new FileStream(path, FileMode.Create);
        using var writer = new BinaryWriter(file);
        // Positions the stream at a byte inside a 2048-byte sector counted from the partition
        // start. Partition 0 makes the layout start at the file's first byte.
        void At(long sector, int offset) => file.Position = partition + sector * 2048 + offset;

        var magic = Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA");
        // After the magic come 33, the sector the root directory is written to next, and 2048, the
        // size of that directory.
        At(32, 0); writer.Write(magic); writer.Write(33u); writer.Write(2048u);
        At(32, 0x7EC); writer.Write(magic);

        // The first field, 5, counts four-byte units, which leads to the second entry written at
        // byte 20.
        At(33, 0); writer.Write((ushort)5); writer.Write((ushort)0); writer.Write(40u); writer.Write(0u);
        writer.Write((byte)0x10); writer.Write((byte)5); writer.Write(Encoding.ASCII.GetBytes("Media"));
        // The executable lies at sector 34 and spans 4096 bytes, which is two sectors.
        At(33, 20); writer.Write((ushort)0); writer.Write((ushort)0); writer.Write(34u); writer.Write(4096u);
        writer.Write((byte)0x20); writer.Write((byte)11); writer.Write(Encoding.ASCII.GetBytes("DEFAULT.XBE"));

        At(34, 0); writer.Write(Encoding.ASCII.GetBytes("XBEH"));
        At(34, 0x104); writer.Write(0x10000u);
        At(34, 0x118); writer.Write(0x10200u);
        At(34, 0x208); writer.Write(titleId); writer.Write(Encoding.Unicode.GetBytes(title));
        At(34, 0x2A0); writer.Write(region);
        At(34, 0x2A8); writer.Write(disc); writer.Write(version);
        // Setting the length to sector 36 makes the file cover both executable sectors, even where
        // nothing was written.
        file.SetLength(partition + 36 * 2048);
        return path;
    }

    public static readonly string StubXemu = Path.Combine(AppContext.BaseDirectory, "xemu");

    public static string LinuxAsset =>
        $"xemu-0.8.92-{(RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "aarch64" : "x86_64")}.AppImage";

    /// <summary>The stand-in server on a free loopback port, with a client whose base address is it.</summary>
    public static (ReleaseServer Server, HttpClient Http) Serve(string root)
    {
        // Binding port 0 lets the system pick a free port. The listener is stopped so the server
        // can bind that same number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return (new ReleaseServer(root, port), new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") });
    }

    /// <summary>The stand-in emulator as an installed xemu, without its version record.</summary>
    public static void InstallStub(string installDirectory)
    {
        Directory.CreateDirectory(installDirectory);
        File.Copy(StubXemu, Path.Combine(installDirectory, "xemu"));
        // Only the owner may read and execute the file, which is enough for the launcher to run
        // it.
        File.SetUnixFileMode(Path.Combine(installDirectory, "xemu"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
    }

    /// <summary>
    /// The downloader and the installer each get their own GitHubReleaseManager over the same
    /// client.
    /// </summary>
    public static XemuInstaller Installer(HttpClient http, string installDirectory, string repo = "xemu") =>
        new(new ReleaseDownloader(new GitHubReleaseManager(http), new HttpFileDownloader(http)), new GitHubReleaseManager(http),
            Options.Create(new XemuOptions { InstallDirectory = installDirectory, Release = { Owner = "xemu-project", Repo = repo } }));

    public virtual void Dispose()
    {
        // Pooled SQLite connections can hold the database file open, which would make the
        // recursive delete fail.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Root, recursive: true);
    }
}
