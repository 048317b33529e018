/*
 * Exercises the desktop view models against a real library database and image files written
 * through the TestFiles base: the library list, playing a game, editing a game's settings, the
 * setup checklist, installing from a local release server, and how setting rows write values.
 * Cover requests go to a handler that answers 404 to everything.
 */
using System.Net;
using Microsoft.Extensions.Options;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Localization;
using XemuManager.Core.Platform;
using XemuManager.Core.Tests;
using XemuManager.Core.Xemu;
using XemuManager.Desktop.ViewModels;

namespace XemuManager.Desktop.Tests;

public class ViewModelTests : TestFiles
{
    private class NoDrives : IDriveNotifier { public void Start() { } }

    private class NoFolders : IFolderOpener { public Task OpenAsync(string folder) => Task.CompletedTask; }

    /// <summary>
    /// Answers every request with 404, so the cover store built on it never receives an image and
    /// needs no network.
    /// </summary>
    private class NoCovers : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
    }

    private readonly LibraryWatcher _watcher = new();
    private readonly CoverStore _covers = new(new HttpClient(new NoCovers()));
    /// <summary>
    /// A new store on each read, all over the same Database, so what one instance saves the next
    /// one loads.
    /// </summary>
    private GameProfileStore Profiles => new(Database);
    private XemuConfig Config => new(Options.Create(new XemuOptions { InstallDirectory = PathOf("xemu") }), Database);

    private GamePlayer Player()
    {
        var options = Options.Create(new XemuOptions { InstallDirectory = PathOf("xemu") });
        return new GamePlayer(new GameRunner(new XemuLauncher(options), Config, Profiles), Installer(new HttpClient(), PathOf("xemu")), Config);
    }

    private LibraryViewModel Library() => new(Database, new GameLibrary(Database), _watcher, new NoDrives(), Player(),
        _covers, Profiles, new UpdateCheck(Installer(new HttpClient(), PathOf("xemu"))));

    /// <summary>
    /// Writes the boot ROM, BIOS and hard disk files and records their paths; a BIOS of 1000 bytes
    /// instead of 256 KiB leaves it not ready.
    /// </summary>
    private void SetSystemFiles(int biosLength = 256 * 1024)
    {
        new PathStore(Database, SystemFile.BootRom).Set(WriteFile("mcpx.bin", 512));
        new PathStore(Database, SystemFile.Bios).Set(WriteFile("bios.bin", biosLength));
        new PathStore(Database, SystemFile.HardDisk).Set(WriteFile("hdd.img", 1024 * 1024));
    }

    [Fact]
    public async Task LibraryScansFiltersSearchesSortsAndRemoves()
    {
        WriteImage("games/alpha.iso", title: "Alpha", titleId: 0x41430001);
        WriteImage("games/beta.iso", title: "Beta", titleId: 0x41430002);
        var single = WriteImage("single.iso", title: "Gamma", titleId: 0x41430003);
        PathStore.Folders(Database).Add(PathOf("games"));
        new GameLibrary(Database).AddFiles([single]);
        // Only Beta is a favourite and has been played; the key is its title ID in hex followed by
        // -1.
        Profiles.Save(new() { Key = "41430002-1", IsFavorite = true, LastPlayedUtc = DateTime.UtcNow });
        var library = Library();

        await library.AppearAsync();
        Assert.Equal(["Alpha", "Beta", "Gamma"], library.Games.Select(g => g.Title));
        Assert.Equal(Loc.T("Library.ManyGames", 3), library.CountText);
        Assert.Equal("Alpha", library.SelectedGame.Title);

        // Index 1 leaves only Beta, the one favourite, and marks that chip active; index 3 leaves
        // no game and shows the all-fine text instead.
        library.SetFilterCommand.Execute(library.Filters[1]);
        Assert.Equal(["Beta"], library.Games.Select(g => g.Title));
        Assert.True(library.Filters[1].IsActive);
        library.SetFilterCommand.Execute(library.Filters[3]);
        Assert.Equal(Loc.T("Library.AllFine"), library.EmptyText);
        library.SetFilterCommand.Execute(library.Filters[0]);

        // Search ignores case: GAM matches Gamma and nothing else.
        library.SearchText = "GAM";
        Assert.Equal(["Gamma"], library.Games.Select(g => g.Title));
        library.SearchText = "nothing like it";
        Assert.Equal(Loc.T("Library.NoMatch"), library.EmptyText);
        library.SearchText = "";
        // Sort index 1 puts Beta, the only game played, first; Alpha and Gamma, never played, stay
        // in title order.
        library.SortIndex = 1;
        Assert.Equal(["Beta", "Alpha", "Gamma"], library.Games.Select(g => g.Title));

        // Gamma came in as a single file, not through the folder, so removing it empties the
        // stored file list.
        await library.RemoveGameCommand.ExecuteAsync(library.Games[2]);
        Assert.Equal(["Beta", "Alpha"], library.Games.Select(g => g.Title));
        Assert.Empty(PathStore.Files(Database).Load());
    }

    [Fact]
    public async Task LibraryPlaysAGame()
    {
        // Puts an emulator and the system files in place so the play command has what it launches
        // with.
        InstallStub(PathOf("xemu"));
        SetSystemFiles();
        WriteImage("games/alpha.iso", title: "Alpha");
        PathStore.Folders(Database).Add(PathOf("games"));
        var library = Library();
        await library.AppearAsync();

        await library.PlayCommand.ExecuteAsync(library.Games[0]);

        // The default image has title ID 4D530004, so playing records the time under 4D530004-1
        // and on the card itself.
        Assert.NotNull(Profiles.Load("4D530004-1").LastPlayedUtc);
        Assert.NotNull(library.Games[0].LastPlayed);
    }

    [Fact]
    public void DetailSavesResetsAndMarksFavourites()
    {
        var card = new GameCard(XisoReader.Read(WriteImage("game.iso"))!);
        var detail = new GameDetailViewModel(Profiles, Config, new GameLibrary(Database), Player(), new NoFolders(), _covers);
        // Hands over the card under the key game, the way page navigation passes it.
        detail.ApplyQueryAttributes(new Dictionary<string, object> { ["game"] = card });
        Assert.True(detail.UseGlobal);
        var network = detail.Sections.Single(s => s.Title == Loc.T("Game.Network")).Items;
        // Rows 2 and 3 of the Network section are the UDP bind and remote address fields, which
        // carry different hints.
        Assert.NotEqual(network[2].Hint, network[3].Hint);

        // The first row of the first section is the renderer; index 1 picks Vulkan, saved as
        // VULKAN.
        detail.UseGlobal = false;
        ((ChoiceSetting)detail.Sections[0].Items[0]).Index = 1;
        detail.SaveCommand.Execute(null);
        var saved = Profiles.Load("4D530004-1");
        Assert.False(saved.UseGlobal);
        Assert.Equal("VULKAN", GameProfileStore.SettingsOf(saved)!.Renderer);
        Assert.Equal(Loc.T("Detail.Saved"), detail.SaveText);

        detail.ToggleFavoriteCommand.Execute(null);
        Assert.True(Profiles.Load("4D530004-1").IsFavorite);
        Assert.Equal("★", detail.FavoriteText);

        // Reset goes back to global settings and OpenGL but keeps the favourite mark.
        detail.ResetCommand.Execute(null);
        saved = Profiles.Load("4D530004-1");
        Assert.True(saved.UseGlobal);
        Assert.Equal("OPENGL", GameProfileStore.SettingsOf(saved)!.Renderer);
        Assert.True(saved.IsFavorite);
    }

    [Fact]
    public void SetupShowsWhichFilesAreReady()
    {
        // A short BIOS and no hard disk leave one of the three files ready.
        SetSystemFiles(biosLength: 1000);
        new PathStore(Database, SystemFile.HardDisk).Remove(PathOf("hdd.img"));
        var setup = new SetupViewModel(Database);

        setup.Load();
        Assert.Equal([true, false, false], setup.Items.Select(i => i.IsReady));
        Assert.Equal(Loc.T("Setup.Ready"), setup.Items[0].StatusText);
        Assert.Equal(Loc.T("Setup.NoFile"), setup.Items[2].PathText);
        Assert.Equal(Loc.T("Setup.Progress", 1, 3), setup.Summary);

        SetSystemFiles();
        setup.Load();
        Assert.Equal(Loc.T("Setup.AllSet"), setup.Summary);
    }

    [Fact]
    public async Task EmulatorInstallsFromTheReleaseServer()
    {
        // Lays the file out as owner/repo/tag/asset for Serve; the tag v0.8.92 shows as version
        // 0.8.92 after the install.
        File.Copy(StubXemu, WriteFile($"releases/xemu-project/xemu/v0.8.92/{LinuxAsset}", 0), true);
        var (server, http) = Serve(PathOf("releases"));
        using var _ = server;
        var emulator = new EmulatorViewModel(Installer(http, PathOf("xemu")));
        emulator.Load();
        Assert.Equal((Loc.T("Emulator.NotInstalled"), Loc.T("Emulator.Install")), (emulator.VersionText, emulator.InstallText));

        await emulator.InstallCommand.ExecuteAsync(null);

        Assert.Equal((Loc.T("Emulator.Installed", "0.8.92"), Loc.T("Emulator.Update")), (emulator.VersionText, emulator.InstallText));
        Assert.False(emulator.IsInstalling);
    }

    [Fact]
    public void ChoiceAndSliderRowsWriteOnlyRealChanges()
    {
        string stored = "unknown";
        int writes = 0;
        // The stored value unknown matches no option, so the row shows index 0 without writing; -1
        // is ignored, and setting 1 twice writes once.
        var choice = new ChoiceSetting("", "", [("Low", "l"), ("High", "h")], () => stored, v => { stored = v; writes++; });
        Assert.Equal(0, choice.Index);
        choice.Index = -1;
        choice.Index = 1;
        choice.Index = 1;
        Assert.Equal(("h", 1, 1), (stored, writes, choice.Index));

        double volume = 0;
        // The slider rounds to two decimals: 0.4567 is written as 0.46.
        new SliderSetting("", "", () => volume, v => volume = v).Value = 0.4567;
        Assert.Equal(0.46, volume);
    }

    public override void Dispose()
    {
        _watcher.Dispose();
        base.Dispose();
    }
}
