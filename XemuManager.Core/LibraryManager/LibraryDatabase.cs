/*
 * Sets up the SQLite library database. The constructor ensures the folder exists, builds the
 * context options, applies the migrations, then imports an old-format database if one is present.
 * Open hands out a new context over those options for each unit of work.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using XemuManager.Core.Data;

namespace XemuManager.Core.LibraryManager;

/// <summary>
/// The library's database: one SQLite file in the data folder holds the game paths and the
/// per-game settings. The schema is EF Core's business — the migrations in
/// <c>XemuManager.Core.Data</c> — so changing the model means adding one.
/// </summary>
public class LibraryDatabase
{
    private readonly DbContextOptions<LibraryDbContext> _options;

    public LibraryDatabase(string? databasePath = null)
    {
        databasePath ??= Path.Combine(AppPaths.Data, "xemumanager.db");
        var folder = Path.GetDirectoryName(databasePath)!;
        Directory.CreateDirectory(folder);

        _options = new DbContextOptionsBuilder<LibraryDbContext>()
            .UseSqlite(new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString())
            .Options;

        // The migrations create the schema or bring it up to date.
        using (var db = Open())
            db.Database.Migrate();

        // The import runs after Migrate because it writes through PathStore, which needs the paths
        // table to exist.
        ImportOldDatabase(Path.Combine(folder, "library.db"));
    }

    public LibraryDbContext Open() => new(_options);

    /// <summary>
    /// A library kept in the old one-file SQLite database is brought into the new one once,
    /// after which the old file is moved out of the way.
    /// </summary>
    private void ImportOldDatabase(string oldPath)
    {
        if (!File.Exists(oldPath)) return;

        // Pooling is off so that closing the connection releases the old file, which lets the move
        // below succeed.
        var builder = new SqliteConnectionStringBuilder { DataSource = oldPath, Pooling = false };
        using (var old = new SqliteConnection(builder.ToString()))
        {
            old.Open();
            using var cmd = old.CreateCommand();
            cmd.CommandText = "SELECT Path, Kind FROM Paths";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                new PathStore(this, reader.GetString(1)).Add(reader.GetString(0));
        }

        // Renaming to .bak, replacing any earlier backup, means the next start finds no old file
        // and skips the import.
        File.Move(oldPath, oldPath + ".bak", overwrite: true);
    }
}
