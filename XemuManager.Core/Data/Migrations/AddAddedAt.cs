/*
 * Adds a required AddedAt column, a 64-bit integer, to Games and drops it on rollback. The target
 * model it records is the previous one plus AddedAt, with the Profiles and Paths entities
 * unchanged, and it matches the current snapshot.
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
    [Migration("20261211081228_AddAddedAt")]
    public class AddAddedAt : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, every game row already in the table is given 0
            // when Up runs; rows added later get whatever value is written with them.
            migrationBuilder.AddColumn<long>(
                name: "AddedAt",
                table: "Games",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0L);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back removes AddedAt along with its values; running Up again afterwards
            // restores the column but refills every row with 0.
            migrationBuilder.DropColumn(
                name: "AddedAt",
                table: "Games");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.34");

            modelBuilder.Entity("XemuManager.Core.Data.GameEntry", b =>
                {
                    // FilePath keeps its NOCASE collation, so path lookups and key uniqueness
                    // ignore ASCII letter case here too.
                    b.Property<string>("FilePath")
                        .HasColumnType("TEXT")
                        .UseCollation("NOCASE");

                    // AddedAt is the only property that differs from the previous migration's
                    // target model.
                    b.Property<long>("AddedAt")
                        .HasColumnType("INTEGER");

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

                    // Games stays keyed by file path alone, so each path holds one game row;
                    // DiscNumber is a plain column, not part of the key.
                    b.HasKey("FilePath");

                    b.ToTable("Games");
                });

            modelBuilder.Entity("XemuManager.Core.Data.GameProfile", b =>
                {
                    b.Property<string>("Key")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsFavorite")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("LastPlayedUtc")
                        .HasColumnType("TEXT");

                    b.Property<long>("PlayedSeconds")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SettingsJson")
                        .HasColumnType("TEXT");

                    b.Property<bool>("UseGlobal")
                        .HasColumnType("INTEGER");

                    // Profiles keeps its single text key without NOCASE, unlike the game and path
                    // keys.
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

                    // Paths uses Path and Kind together as its key, so one folder can be stored
                    // once per distinct Kind value.
                    b.HasKey("Path", "Kind");

                    b.ToTable("Paths");
                });
#pragma warning restore 612, 618
        }
    }
}
