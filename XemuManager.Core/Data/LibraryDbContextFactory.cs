/*
 * Builds a SQLite-backed context for Entity Framework design-time tools and ignores the arguments
 * it is passed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace XemuManager.Core.Data;

public class LibraryDbContextFactory : IDesignTimeDbContextFactory<LibraryDbContext>
{
    public LibraryDbContext CreateDbContext(string[] args)
    {
        var builder = new DbContextOptionsBuilder<LibraryDbContext>();
        // The path is relative, so the file opens in the tool's working directory.
        builder.UseSqlite("Data Source=design.db");
        return new LibraryDbContext(builder.Options);
    }
}
