/*
 * Checks the library against a real SQLite file in each test's own temporary Root. It covers
 * migration with a one-time import from an older database, saved paths kept per kind, adding and
 * rescanning images, and reading title data from images built by WriteImage. Database is only
 * created on first access, so files written before then are what the migration sees.
 */
using Microsoft.Data.Sqlite;
using XemuManager.Core.LibraryManager;

namespace XemuManager.Core.Tests;

public class LibraryTests : TestFiles
{
    [Fact]
    public void NewDatabaseMigratesAndImportsTheOldOneOnce()
    {
        var old = WriteFile("data/library.db", 0);
        // Pooling is off so disposing the connection closes the file, letting the first access to
        // Database move it to the .bak name.
        using (var connection = new SqliteConnection($"Data Source={old};Pooling=False"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE Paths (Path TEXT, Kind TEXT); INSERT INTO Paths VALUES ('/games', 'folder'), ('/one.iso', 'file');";
            command.ExecuteNonQuery();
        }

        // This is the first access to Database: it creates xemumanager.db, imports the two old
        // rows by kind and renames the old file.
        Assert.Equal(["/games"], PathStore.Folders(Database).Load());
        Assert.Equal(["/one.iso"], PathStore.Files(Database).Load());
        Assert.False(File.Exists(old));
        Assert.True(File.Exists(old + ".bak"));

        // A second open of the same database must not import the old folder again, so the count
        // stays at one.
        new LibraryDatabase(PathOf("data", "xemumanager.db"));
        Assert.Single(PathStore.Folders(Database).Load());
    }

    [Fact]
    public void PathStoreKeepsOneRowPerPathAndKind()
    {
        var folders = PathStore.Folders(Database);
        // Path compares without case, so "/games" hits the "/Games" row and the first spelling
        // stays. The same path under the file kind is its own row.
        folders.Add("/Games");
        folders.Add("/games");
        PathStore.Files(Database).Add("/Games");
        Assert.Equal(["/Games"], folders.Load());

        folders.Add("/more");
        folders.Remove("/GAMES");
        Assert.Equal(["/more"], folders.Load());

        var bios = new PathStore(Database, "bios");
        // Set keeps one path per kind: the second call replaces the first and leaves the rows of
        // other kinds alone.
        bios.Set("/a.bin");
        bios.Set("/b.bin");
        Assert.Equal("/b.bin", bios.First());
        Assert.Equal(["/Games"], PathStore.Files(Database).Load());
    }

    [Fact]
    public void AddFilesKeepsOnlyXboxImages()
    {
        var library = new GameLibrary(Database);
        var game = WriteImage("game.iso");
        var notAnImage = WriteFile("empty.iso", 100_000);
        var otherType = WriteImage("game.bin");

        // Only game.iso counts. empty.iso has the extension but no image inside, game.bin is a
        // real image whose extension is not taken, and gone.iso does not exist.
        Assert.Equal(1, library.AddFiles([game, notAnImage, otherType, PathOf("gone.iso")]));
        Assert.Equal([game], PathStore.Files(Database).Load());

        var games = library.Refresh();
        var found = Assert.Single(games).Metadata;
        Assert.Equal(("4D530004", "Test Game", ImageType.Xiso), (found.TitleId, found.Title, found.ImageType));
    }

    [Fact]
    public void RefreshReadsFoldersAndFilesAndReusesUnchangedRows()
    {
        var library = new GameLibrary(Database);
        WriteImage("games/b.iso", title: "Beta");
        WriteImage("games/sub/a.xiso", title: "Alpha", titleId: 0x41430001);
        var single = WriteImage("single.iso", title: "Gamma", titleId: 0x41430002);
        WriteImage("elsewhere.iso");
        PathStore.Folders(Database).Add(PathOf("games"));
        PathStore.Files(Database).Add(single);

        Assert.Equal(["Alpha", "Beta", "Gamma"], library.Refresh().Select(g => g.Metadata.Title));

        using (var db = Database.Open())
        {
            // Changing the stored title while the file stays the same shows that the next Refresh
            // takes unchanged files from their rows instead of reading the image again.
            db.Games.Single(g => g.Title == "Beta").Title = "Cached";
            db.SaveChanges();
        }
        Assert.Equal(["Alpha", "Cached", "Gamma"], library.Refresh().Select(g => g.Metadata.Title));
    }

    [Fact]
    public void RefreshMarksVanishedFilesAndFollowsMovedCopies()
    {
        var library = new GameLibrary(Database);
        PathStore.Folders(Database).Add(PathOf("games"));
        var moved = WriteImage("games/moved.iso", title: "Moved", titleId: 0x41430001);
        var vanished = WriteImage("games/vanished.iso", title: "Vanished", titleId: 0x41430002);
        var outside = WriteImage("outside.iso", title: "Outside", titleId: 0x41430003);
        PathStore.Files(Database).Add(outside);
        var addedAt = library.Refresh().Single(g => g.Metadata.Title == "Moved").AddedAt;

        File.Move(moved, PathOf("games", "renamed.iso"));
        File.Delete(vanished);
        File.Delete(outside);
        PathStore.Files(Database).Remove(outside);
        var games = library.Refresh();

        // The unlisted file drops out, the file deleted inside the folder stays as a missing
        // entry, and the moved file points at renamed.iso with its first AddedAt.
        Assert.Equal(["Moved", "Vanished"], games.Select(g => g.Metadata.Title));
        Assert.Equal((PathOf("games", "renamed.iso"), addedAt, false),
            (games[0].Metadata.FilePath, games[0].AddedAt, games[0].IsMissing));
        Assert.True(games[1].IsMissing);
    }

    [Fact]
    public void RemoveDropsTheFileAndItsRow()
    {
        var library = new GameLibrary(Database);
        var game = WriteImage("game.iso");
        PathStore.Folders(Database).Add(PathOf("games") + "/");
        var inFolder = WriteImage("games/in.iso", titleId: 0x41430001);
        library.AddFiles([game]);
        library.Refresh();

        library.Remove(game);

        Assert.Empty(PathStore.Files(Database).Load());
        Assert.Equal([inFolder], library.Load().Select(g => g.Metadata.FilePath));
        Assert.True(library.IsInFolder(inFolder));
        Assert.False(library.IsInFolder(game));
        // A sibling whose name starts with the folder's name is not inside it, so a bare text
        // prefix match would fail here.
        Assert.False(library.IsInFolder(PathOf("games-other", "x.iso")));
    }

    [Fact]
    public void XisoReaderReadsPlainAndRedumpImages()
    {
        var plain = XisoReader.Read(WriteImage("plain.iso", titleId: 0x4D530004, title: "Halo", disc: 2, region: 7, version: 0x10A));
        Assert.Equal(new XboxMetaData(PathOf("plain.iso"), ImageType.Xiso, "4D530004", "Halo",
            GameRegion.NorthAmerica | GameRegion.Japan | GameRegion.RestOfWorld, 0x10A, 2), plain);

        var redump = XisoReader.Read(WriteImage("redump.iso", partition: 0x02080000));
        Assert.Equal(ImageType.RedumpXgd3, redump!.ImageType);

        // A run of zeros large enough to hold the descriptor, and a 10-byte file, both give null
        // rather than an exception.
        Assert.Null(XisoReader.Read(WriteFile("zeros.iso", 0x20000)));
        Assert.Null(XisoReader.Read(WriteFile("tiny.iso", 10)));
    }
}
