/*
 * Builds the game list from the saved folders and single files, and stores it as rows of the Games
 * table. Refresh walks the files on disk and reuses a cached row when size and timestamp match,
 * reading the file otherwise. It then decides what happens to rows whose file is gone: drop them,
 * mark them missing, or hand their AddedAt to a new copy. Finally it replaces the whole table and
 * reloads it sorted by title. AddFiles and Remove only change the stored path lists and rows; game
 * entries are rebuilt by the next Refresh.
 */
namespace XemuManager.Core.LibraryManager;

/// <summary>
/// A <see cref="XboxMetaData"/> with the size and last-write time of its file, so a later
/// refresh can tell whether the cached entry still matches the file without reading it again.
/// </summary>
public record LibraryGame(XboxMetaData Metadata, long FileSize, long ModifiedAt, bool IsMissing = false, long AddedAt = 0);

/// <summary>
/// The game library: what's in the folders the player added, persisted the same way
/// the folders themselves are (a row in SQLite).
/// <para>
/// A refresh reuses the cached entry of a file whose path, size and timestamp are
/// unchanged, and reads the rest.
/// </para>
/// </summary>
public class GameLibrary(LibraryDatabase database)
{

    /// <summary>
    /// What <see cref="IsGameFile"/> accepts.
    /// </summary>
    public static readonly string[] Extensions = [".iso", ".xiso"];

    /// <summary>
    /// A default EnumerationOptions skips hidden and system entries and ignores folders it cannot
    /// access, so one locked subfolder does not stop the walk.
    /// </summary>
    private static readonly EnumerationOptions Recursive = new() { RecurseSubdirectories = true };

    /// <summary>
    /// Adds the Xbox image files among <paramref name="paths"/> — the rest are
    /// ignored, as are files that can't be read as an Xbox image. Returns how many
    /// games that turned up, whether new or already known.
    /// </summary>
    public int AddFiles(IEnumerable<string> paths)
    {
        // Only the path is recorded; the metadata read below serves only to reject files that are
        // not Xbox images, and is then discarded.
        var store = PathStore.Files(database);
        var added = 0;
        foreach (var path in paths.Where(IsGameFile))
        {
            try
            {
                if (XisoReader.Read(path) is null) { continue; }
            }
            catch (Exception ex) when (IsBrokenFile(ex)) { continue; }
            store.Add(path);
            added++;
        }
        return added;
    }

    public List<LibraryGame> Load()
    {
        using var db = database.Open();
        // The query sorts by title in the database; AsEnumerable switches to in-memory work so the
        // record constructors run on the client.
        return db.Games.OrderBy(g => g.Title).AsEnumerable().Select(g => new LibraryGame(
            new XboxMetaData(g.FilePath, g.ImageType, g.TitleId, g.Title, g.Region, g.Version, g.DiscNumber),
            g.FileSize, g.ModifiedAt, g.IsMissing, g.AddedAt)).ToList();
    }

    /// <summary>
    /// Everything in the owned folders plus the individually added files, with each game
    /// pointing at the copy that's actually there: the same file at the same path, size and
    /// timestamp as before won't be read again — its entry comes out of the cache — while a
    /// file that's new or changed gets the full read.
    /// </summary>
    public List<LibraryGame> Refresh()
    {
        var folders = PathStore.Folders(database).Load();
        var singles = PathStore.Files(database).Load();
        // Snapshot of the rows before this refresh, keyed by path without regard to case, matching
        // the comparer used for games.
        var cached = Load().ToDictionary(g => g.Metadata.FilePath, StringComparer.OrdinalIgnoreCase);
        var games = new Dictionary<string, LibraryGame>(StringComparer.OrdinalIgnoreCase);
        foreach (var path in FindFiles(folders, singles))
        {
            cached.TryGetValue(path, out var game);
            try
            {
                FileInfo file = new(path);
                var size = file.Length;
                var modified = file.LastWriteTimeUtc.Ticks;
                // An unchanged size and timestamp reuse the row as it is, clearing any earlier
                // missing mark, and the file is never opened.
                if (game?.FileSize == size && game.ModifiedAt == modified) { games[path] = game with { IsMissing = false }; continue; }
                // A new or changed file that no longer reads as an Xbox image gets no entry; its
                // old row is then dropped below, because the file still exists.
                var metadata = XisoReader.Read(path);
                if (metadata is not null)
                    games[path] = new(metadata, size, modified, false, game?.AddedAt ?? DateTime.UtcNow.Ticks);
            }
            catch (Exception ex) when (IsBrokenFile(ex))
            {
                // A file that cannot be read this time keeps its old row as present; a new file
                // that fails is simply left out.
                if (game is not null)
                    games[path] = game with { IsMissing = false };
            }
        }

        // New paths only; these are the candidates for a moved copy of a game whose old file
        // vanished.
        var added = games.Values.Where(g => !cached.ContainsKey(g.Metadata.FilePath)).ToList();
        foreach (var (_, game) in cached)
        {
            if (games.ContainsKey(game.Metadata.FilePath)) continue;
            // The file exists but was not collected above, for example because it is unreadable or
            // no longer an Xbox image, so its row is dropped.
            if (File.Exists(game.Metadata.FilePath)) continue;
            // A path whose folder or single-file entry was removed leaves the library instead of
            // being marked missing.
            if (!IsInLibrary(game.Metadata.FilePath, folders, singles)) continue;

            // Gone from disk, but it may have been re-encoded rather than deleted. The new copy
            // has its own path, so it turns up as a new entry above — same title, same disc,
            // same size. Without this it reads as an unplayable title and a duplicate side by side.
            if (added.FirstOrDefault(g => IsSameGame(g, game)) is { } moved)
                games[moved.Metadata.FilePath] = moved with { AddedAt = game.AddedAt };
            else
                games[game.Metadata.FilePath] = game with { IsMissing = true };
        }

        // Save replaces every row, and Load then reads them back so the result comes sorted by
        // title.
        Save(games.Values);
        return Load();
    }

    public void Remove(string filePath)
    {
        // Only the single-file entry and the row go; a file that sits under a saved folder returns
        // on the next Refresh.
        PathStore.Files(database).Remove(filePath);
        using var db = database.Open();
        db.Games.RemoveRange(db.Games.Where(g => g.FilePath == filePath));
        db.SaveChanges();
    }

    public bool IsInFolder(string filePath) => IsInLibrary(filePath, PathStore.Folders(database).Load(), []);

    /// <summary>
    /// Whether a read failure is about this one file — a file that vanished between the
    /// search and the open, a locked one, a path the system won't take. The library skips
    /// past those; anything else isn't caught.
    /// </summary>
    private static bool IsBrokenFile(Exception ex) => ex is IOException or UnauthorizedAccessException or ArgumentException or OverflowException;

    /// <summary>
    /// The same title as the game it replaces: same title ID, same disc number and same size.
    /// </summary>
    private static bool IsSameGame(LibraryGame a, LibraryGame b) =>
        a.Metadata.TitleId == b.Metadata.TitleId && a.Metadata.DiscNumber == b.Metadata.DiscNumber && a.FileSize == b.FileSize;

    private static bool IsInLibrary(string path, List<string> folders, List<string> singles) =>
        singles.Contains(path, StringComparer.OrdinalIgnoreCase)
        || folders.Any(folder => path.StartsWith(Path.TrimEndingDirectorySeparator(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));

    public static bool IsGameFile(string path) => Extensions.Any(extension => path.EndsWith(extension, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Every image under the folders that exist, plus the files added one at a
    /// time that still exist — a folder and a file naming the same path show up once.
    /// </summary>
    private static IEnumerable<string> FindFiles(List<string> folders, List<string> singles) =>
        folders.SelectMany(FindInFolder)
            .Concat(singles.Where(File.Exists).Where(IsGameFile))
            .Distinct(StringComparer.OrdinalIgnoreCase);

    private static List<string> FindInFolder(string folder)
    {
        try
        {
            // ToList runs the whole walk inside the try, so an IOException raised mid-walk, such
            // as the folder disappearing, yields an empty list for that folder.
            return Directory.Exists(folder) ? Directory.EnumerateFiles(folder, "*", Recursive).Where(IsGameFile).ToList() : [];
        }
        catch (IOException) { return []; }
    }

    private void Save(IEnumerable<LibraryGame> games)
    {
        using var db = database.Open();
        // The old rows are deleted in a first SaveChanges before the new set is added; if anything
        // throws before Commit, the transaction is rolled back when disposed, leaving the previous
        // library in place.
        using var transaction = db.Database.BeginTransaction();
        db.Games.RemoveRange(db.Games);
        db.SaveChanges();
        db.Games.AddRange(games.Select(entry => new Data.GameEntry
        {
            FilePath = entry.Metadata.FilePath, Title = entry.Metadata.Title, TitleId = entry.Metadata.TitleId,
            ImageType = entry.Metadata.ImageType, Region = entry.Metadata.Region, Version = entry.Metadata.Version,
            DiscNumber = entry.Metadata.DiscNumber, FileSize = entry.FileSize, ModifiedAt = entry.ModifiedAt,
            IsMissing = entry.IsMissing, AddedAt = entry.AddedAt,
        }));
        db.SaveChanges();
        transaction.Commit();
    }
}
