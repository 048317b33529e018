/*
 * Creates the Profiles table, which holds per-game settings, a favourite flag and play time, and
 * drops it on rollback. BuildTargetModel records the schema after this step: Games with its
 * IsMissing column from the previous migration, the new GameProfile entity, and Paths unchanged.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using XemuManager.Core.Data;

#nullable disable

namespace XemuManager.Core.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LibraryDbContext))]
    [Migration("20261210192123_AddGameProfiles")]
    public class AddGameProfiles : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Profiles has only a primary key and no foreign key to Games, so the database itself
            // does not tie a profile row to any game row or remove it when a game is deleted.
            migrationBuilder.CreateTable(
                name: "Profiles",
                columns: table => new
                {
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    UseGlobal = table.Column<bool>(type: "INTEGER", nullable: false),
                    SettingsJson = table.Column<string>(type: "TEXT", nullable: true),
                    IsFavorite = table.Column<bool>(type: "INTEGER", nullable: false),
                    PlayedSeconds = table.Column<long>(type: "INTEGER", nullable: false),
                    LastPlayedUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Key is the sole key, so each key value can have at most one profile, and
                    // inserting a duplicate fails with a constraint error.
                    table.PrimaryKey("PK_Profiles", x => x.Key);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes the table with all stored favourites, play times and settings;
            // nothing is copied elsewhere first.
            migrationBuilder.DropTable(
                name: "Profiles");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.34");

            modelBuilder.Entity("XemuManager.Core.Data.GameEntry", b =>
                {
                    b.Property<string>("FilePath")
                        .HasColumnType("TEXT")
                        .UseCollation("NOCASE");

                    b.Property<int>("DiscNumber")
                        .HasColumnType("INTEGER");

                    b.Property<long>("FileSize")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ImageType")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsMissing")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ModifiedAt")
                        .HasColumnType("INTEGER");

                    b.Property<uint>("Region")
                        .HasColumnType("INTEGER");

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

            // Unlike FilePath in Games, Key has no NOCASE collation, so SQLite's default binary
            // comparison treats keys that differ only in letter case as distinct profiles.
            modelBuilder.Entity("XemuManager.Core.Data.GameProfile", b =>
                {
                    b.Property<string>("Key")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsFavorite")
                        .HasColumnType("INTEGER");

                    // The SQLite provider keeps the .NET DateTime in a TEXT column, and null is
                    // allowed, matching the nullable column created in Up.
                    b.Property<DateTime?>("LastPlayedUtc")
                        .HasColumnType("TEXT");

                    b.Property<long>("PlayedSeconds")
                        .HasColumnType("INTEGER");

                    // SettingsJson is the only nullable string in the model; Title and TitleId in
                    // Games are marked required, while this one is not.
                    b.Property<string>("SettingsJson")
                        .HasColumnType("TEXT");

                    // UseGlobal and IsFavorite are booleans kept as INTEGER 0 or 1, and because
                    // they are non-nullable they have no missing state.
                    b.Property<bool>("UseGlobal")
                        .HasColumnType("INTEGER");

                    b.HasKey("Key");

                    b.ToTable("Profiles");
                });

            modelBuilder.Entity("XemuManager.Core.Data.SavedPath", b =>
                {
                    b.Property<string>("Path")
                        .HasColumnType("TEXT")
                        .UseCollation("NOCASE");

                    b.Property<string>("Kind")
                        .HasColumnType("TEXT");

                    b.HasKey("Path", "Kind");

                    b.ToTable("Paths");
                });
#pragma warning restore 612, 618
        }
    }
}
