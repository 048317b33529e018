/*
 * Maps the library onto SQLite: folders are keyed by path plus kind, games by file path and
 * profiles by key, and path columns match case-insensitively.
 */
using Microsoft.EntityFrameworkCore;

namespace XemuManager.Core.Data;

public class LibraryDbContext : DbContext
{
    public LibraryDbContext(DbContextOptions<LibraryDbContext> options) : base(options) { }

    public DbSet<SavedPath> Paths => Set<SavedPath>();
    public DbSet<GameEntry> Games => Set<GameEntry>();
    public DbSet<GameProfile> Profiles => Set<GameProfile>();

    protected override void OnModelCreating(ModelBuilder model)
    {
        model.Entity<SavedPath>(path =>
        {
            // One folder may be saved under several kinds, but under NOCASE "C:\Games" and
            // "c:\games" of the same kind collide as one key.
            path.HasKey(p => new { p.Path, p.Kind });
            path.Property(p => p.Path).UseCollation("NOCASE");
        });

        model.Entity<GameProfile>().HasKey(p => p.Key);

        model.Entity<GameEntry>(game =>
        {
            game.HasKey(g => g.FilePath);
            game.Property(g => g.FilePath).UseCollation("NOCASE");
        });
    }
}
