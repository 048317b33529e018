/*
 * Adds a required boolean IsMissing column to the Games table and can remove it again. Entity
 * Framework Core runs Up and Down when the database is moved to or past this migration.
 * BuildTargetModel describes the whole schema as it stands once this migration has been applied,
 * with Games and Paths but no profile table yet.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using XemuManager.Core.Data;

#nullable disable

namespace XemuManager.Core.Data.Migrations
{
    /// <summary>
    /// Once Up has run, Entity Framework records the migration ID from this attribute in its
    /// history table, so renaming the ID makes the migration look unapplied.
    /// </summary>
    [DbContext(typeof(LibraryDbContext))]
    [Migration("20261210185845_AddIsMissing")]
    public class AddIsMissing : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows need the default; every game already in
            // the table is marked as present (false, stored as 0).
            migrationBuilder.AddColumn<bool>(
                name: "IsMissing",
                table: "Games",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "IsMissing",
                table: "Games");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.34");

            modelBuilder.Entity("XemuManager.Core.Data.GameEntry", b =>
                {
                    // NOCASE makes SQLite compare the key ignoring ASCII letter case, so
                    // C:\Games\a.iso and c:\games\A.ISO would collide as the same primary key.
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
