/*
 * Describes the full current database model, which Entity Framework Core compares against the
 * entity classes when a new migration is generated. It must match the target model of the newest
 * migration, here the one adding AddedAt. If the two drift apart, the next generated migration
 * will contain unwanted or missing schema changes.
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
    /// The attribute binds the snapshot to LibraryDbContext, which is how migration tooling matches
    /// it to that context.
    /// </summary>
    [DbContext(typeof(LibraryDbContext))]
    class LibraryDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.34");

            modelBuilder.Entity("XemuManager.Core.Data.GameEntry", b =>
                {
                    // The NOCASE collation on FilePath is part of the recorded model, so removing
                    // it from the entity configuration would show up as a schema change in the
                    // next migration.
                    b.Property<string>("FilePath")
                        .HasColumnType("TEXT")
                        .UseCollation("NOCASE");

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

                    b.HasKey("FilePath");

                    b.ToTable("Games");
                });

            modelBuilder.Entity("XemuManager.Core.Data.GameProfile", b =>
                {
                    // Key has no collation set, so the snapshot records the default case-sensitive
                    // comparison for profile keys.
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

                    // The composite key lets one path appear once per Kind; Path ignores ASCII
                    // case through NOCASE, while Kind is compared as written.
                    b.HasKey("Path", "Kind");

                    b.ToTable("Paths");
                });
#pragma warning restore 612, 618
        }
    }
}
