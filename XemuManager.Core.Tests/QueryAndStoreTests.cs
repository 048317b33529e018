/*
 * Covers the pieces around the library that need no disc images. LibraryQuery filters, searches
 * and sorts a fixed list of items, GameProfileStore saves profiles by a title-and-disc key,
 * CoverStore builds cover URLs and caches downloads through a fake HTTP handler, and
 * LibraryWatcher reports a new image in a watched folder.
 */
using System.Net;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Xemu;

namespace XemuManager.Core.Tests;

public class QueryAndStoreTests : TestFiles
{
    private record Item(string Title, string FilePath, string TitleId, bool IsFavorite = false,
        DateTime? LastPlayed = null, long AddedAt = 0, bool NeedsAttention = false) : ILibraryItem;

    private static readonly Item[] Items =
    [
        new("Halo", "/g/halo.iso", "4D530004", IsFavorite: true, AddedAt: 1),
        new("Crimson Skies", "/g/skies.iso", "4D530021", LastPlayed: new DateTime(2026, 1, 1), AddedAt: 3),
        new("Jet Set Radio", "/g/jsrf.iso", "53450022", LastPlayed: new DateTime(2026, 5, 1), AddedAt: 2, NeedsAttention: true),
    ];

    private static List<string> Titles(LibraryFilter filter, string search = "", LibrarySort sort = LibrarySort.Title) =>
        LibraryQuery.Apply(Items, filter, search, sort).Select(i => i.Title).ToList();

    [Fact]
    public void QueryFiltersSearchesAndSorts()
    {
        Assert.Equal(["Crimson Skies", "Halo", "Jet Set Radio"], Titles(LibraryFilter.All));
        Assert.Equal(["Halo"], Titles(LibraryFilter.Favorites));
        // Only items with a LastPlayed date count as recently played, and the order stays by
        // title.
        Assert.Equal(["Crimson Skies", "Jet Set Radio"], Titles(LibraryFilter.RecentlyPlayed));
        Assert.Equal(["Jet Set Radio"], Titles(LibraryFilter.NeedsAttention));

        // Search is trimmed and matches the file path as well as the title. Title ids match
        // without case, so "4d53" finds both 4D53 ids.
        Assert.Equal(["Jet Set Radio"], Titles(LibraryFilter.All, " JSRF "));
        Assert.Equal(["Crimson Skies", "Halo"], Titles(LibraryFilter.All, "4d53"));
        Assert.Equal(["Jet Set Radio"], Titles(LibraryFilter.All, "radio"));

        // LastPlayed sorts newest first with the never-played Halo last. DateAdded sorts by
        // AddedAt from high to low: 3, 2, 1.
        Assert.Equal(["Jet Set Radio", "Crimson Skies", "Halo"], Titles(LibraryFilter.All, sort: LibrarySort.LastPlayed));
        Assert.Equal(["Crimson Skies", "Jet Set Radio", "Halo"], Titles(LibraryFilter.All, sort: LibrarySort.DateAdded));
    }

    [Fact]
    public void ProfileStoreSavesNewAndKnownProfiles()
    {
        var store = new GameProfileStore(Database);
        var game = new XboxMetaData("/g.iso", ImageType.Xiso, "4D530004", "Halo", GameRegion.NorthAmerica, 1, 2);
        // The key is the title id and the disc number joined by a dash.
        var key = GameProfileStore.KeyOf(game);
        Assert.Equal("4D530004-2", key);

        // An unknown key yields a fresh profile that uses the global settings and has no settings
        // to decode.
        var profile = store.Load(key);
        Assert.True(profile.UseGlobal);
        Assert.Null(GameProfileStore.SettingsOf(profile));

        profile.UseGlobal = false;
        profile.SettingsJson = GameProfileStore.ToJson(new GameSettings { SurfaceScale = 3, Port1 = "keyboard" });
        store.Save(profile);
        profile = store.Load(key);
        profile.IsFavorite = true;
        // Saving the reloaded profile must update the same row, so LoadAll holds one profile with
        // both changes.
        store.Save(profile);

        var saved = Assert.Single(store.LoadAll()).Value;
        Assert.True(saved.IsFavorite);
        Assert.False(saved.UseGlobal);
        Assert.Equal((3, "keyboard"), (GameProfileStore.SettingsOf(saved)!.SurfaceScale, GameProfileStore.SettingsOf(saved)!.Port1));
    }

    /// <summary>
    /// Answers every request with the given status and three bytes, and records each URI asked for.
    /// </summary>
    private class Answer(HttpStatusCode status) : HttpMessageHandler
    {
        public List<Uri> Asked { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Asked.Add(request.RequestUri!);
            return Task.FromResult(new HttpResponseMessage(status) { Content = new ByteArrayContent([1, 2, 3]) });
        }
    }

    [Fact]
    public async Task CoverStoreDownloadsPrefersCustomAndRemembersMissingArt()
    {
        // The first four hex digits become two ASCII letters (4D gives M, 53 gives S). The last
        // four become a decimal number padded to three digits: 0x0004 gives 004 and 0x1000 gives
        // 4096.
        Assert.Equal("https://raw.githubusercontent.com/xemu-project/xdb/main/titles/MS/004/cover_front_thumbnail.jpg",
            CoverStore.UrlFor("4D530004"));
        Assert.Equal("https://raw.githubusercontent.com/xemu-project/xdb/main/titles/MS/4096/cover_front_thumbnail.jpg",
            CoverStore.UrlFor("4D531000"));
        Assert.Null(CoverStore.UrlFor("00000001"));
        Assert.Null(CoverStore.UrlFor("not hex"));

        var found = new Answer(HttpStatusCode.OK);
        var covers = new CoverStore(new HttpClient(found));
        var custom = WriteFile("mine.png", 4);
        covers.SetCustom("41410001", custom);
        // A custom cover is returned without any request, and Find gives its stored copy, which
        // keeps the .png extension.
        Assert.Equal(covers.Find("41410001"), await covers.GetAsync("41410001"));
        Assert.EndsWith(".png", covers.Find("41410001"));
        Assert.Empty(found.Asked);

        covers.RemoveCustom("41410001");
        var downloaded = await covers.GetAsync("41410001");
        Assert.Equal([1, 2, 3], File.ReadAllBytes(downloaded!));
        Assert.False(covers.HasCustom("41410001"));

        var missing = new Answer(HttpStatusCode.NotFound);
        covers = new CoverStore(new HttpClient(missing));
        Assert.Null(await covers.GetAsync("41410002"));
        // A fresh store over the same handler gets null without asking again, so the not-found
        // answer is remembered beyond one CoverStore instance.
        Assert.Null(await new CoverStore(new HttpClient(missing)).GetAsync("41410002"));
        Assert.Single(missing.Asked);
    }

    [Fact]
    public async Task WatcherReportsANewImageOnce()
    {
        Directory.CreateDirectory(PathOf("games"));
        using var watcher = new LibraryWatcher();
        var changes = 0;
        watcher.Changed += () => Interlocked.Increment(ref changes);
        watcher.Watch([PathOf("games")], []);

        WriteImage("games/new.iso");
        File.WriteAllText(PathOf("games", "notes.txt"), "not a game");
        // Writing one image can raise several file events, yet after the wait the count must be
        // exactly one, and the .txt file adds nothing.
        await Task.Delay(3000);

        Assert.Equal(1, changes);
    }
}
