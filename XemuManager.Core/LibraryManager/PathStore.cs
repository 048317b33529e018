/*
 * Stores one kind of path in the library database, opening a fresh context for each call. The same
 * table holds both kinds, so every query filters on the kind given at construction.
 */
using XemuManager.Core.Data;

namespace XemuManager.Core.LibraryManager;

/// <summary>
/// A list of paths (game folders or game files) kept in the library database — one row each,
/// told apart by kind.
/// </summary>
public class PathStore(LibraryDatabase database, string kind)
{
    public const string FolderKind = "folder";
    public const string FileKind = "file";

    public static PathStore Folders(LibraryDatabase database) => new(database, FolderKind);
    public static PathStore Files(LibraryDatabase database) => new(database, FileKind);

    public List<string> Load()
    {
        using var db = database.Open();
        return db.Paths.Where(p => p.Kind == kind).Select(p => p.Path).ToList();
    }

    public string? First() => Load().FirstOrDefault();

    public void Add(string path)
    {
        using var db = database.Open();
        // A path already stored for this kind is left alone, so Add never creates a duplicate row.
        if (db.Paths.Any(p => p.Kind == kind && p.Path == path))
            return;
        db.Paths.Add(new SavedPath { Path = path, Kind = kind });
        db.SaveChanges();
    }

    public void Remove(string path)
    {
        using var db = database.Open();
        // Removes every matching row; a path that is not stored removes nothing.
        db.Paths.RemoveRange(db.Paths.Where(p => p.Kind == kind && p.Path == path));
        db.SaveChanges();
    }

    public void Set(string path)
    {
        using var db = database.Open();
        // Set leaves this kind with only the one path: existing rows are deleted and saved before
        // the new row is added.
        db.Paths.RemoveRange(db.Paths.Where(p => p.Kind == kind));
        db.SaveChanges();
        db.Paths.Add(new SavedPath { Path = path, Kind = kind });
        db.SaveChanges();
    }
}
