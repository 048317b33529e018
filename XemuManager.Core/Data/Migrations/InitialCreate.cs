/*
 * Creates the Games and Paths tables and drops them on rollback. BuildTargetModel records the
 * schema after this first step: Games as it stood before IsMissing and AddedAt, and Paths.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using XemuManager.Core.Data;

#nullable disable

namespace XemuManager.Core.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LibraryDbContext))]
    [Migration("20261210183000_InitialCreate")]
    public class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // FilePath uses SQLite's NOCASE collation and is the key, so two paths that differ
            // only in letter case are one Games row.
            migrationBuilder.CreateTable(
                name: "Games",
                columns: table => new
                {
                    FilePath = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    TitleId = table.Column<string>(type: "TEXT", nullable: false),
                    ImageType = table.Column<int>(type: "INTEGER", nullable: false),
                    Region = table.Column<uint>(type: "INTEGER", nullable: false),
                    Version = table.Column<uint>(type: "INTEGER", nullable: false),
                    DiscNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    FileSize = table.Column<long>(type: "INTEGER", nullable: false),
                    ModifiedAt = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Games", x => x.FilePath);
                });

            // Paths is keyed on Path and Kind together, so one path can be saved once as a folder
            // and again as a file or system file. Path also compares without case.
            migrationBuilder.CreateTable(
                name: "Paths",
                columns: table => new
                {
                    Path = table.Column<string>(type: "TEXT", nullable: false, collation: "NOCASE"),
                    Kind = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Paths", x => new { x.Path, x.Kind });
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops both tables with all their rows, and nothing is copied out first.
            migrationBuilder.DropTable(
                name: "Games");

            migrationBuilder.DropTable(
                name: "Paths");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Describes the model as it stands after Up, so it has to agree with the tables Up
            // creates.
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.34");

            modelBuilder.Entity("XemuManager.Core.Data.GameEntry", b =>
                {
                    // The key property carries the same NOCASE collation here as in the column
                    // definition.
                    b.Property<string>("FilePath")
                        .HasColumnType("TEXT")
                        .UseCollation("NOCASE");

                    b.Property<int>("DiscNumber")
                        .HasColumnType("INTEGER");

                    b.Property<long>("FileSize")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ImageType")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ModifiedAt")
                        .HasColumnType("INTEGER");

                    // Region and Version are unsigned in the model but stored in INTEGER columns.
                    b.Property<uint>("Region")
                        .HasColumnType("INTEGER");

                    // Title and TitleId are marked required, while the string key is non-null by
                    // being the key.
                    b.Property<string>("Title")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("TitleId")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<uint>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("FilePath");

                    b.ToTable("Games");
                });

            modelBuilder.Entity("XemuManager.Core.Data.SavedPath", b =>
                {
                    b.Property<string>("Path")
                        .HasColumnType("TEXT")
                        .UseCollation("NOCASE");

                    b.Property<string>("Kind")
                        .HasColumnType("TEXT");

                    // The composite key matches PK_Paths in Up.
                    b.HasKey("Path", "Kind");

                    b.ToTable("Paths");
                });
#pragma warning restore 612, 618
        }
    }
}
