/*
 * Tests the localisation lookup, the command-line splitter, the size checks on system files, and
 * XemuConfig. XemuConfig reads the global xemu.toml into settings, writes the global and per-game
 * files before a launch, and names missing system files. Config builds an XemuConfig over
 * Root/xemu and the test database.
 */
using Microsoft.Extensions.Options;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Localization;
using XemuManager.Core.Xemu;

namespace XemuManager.Core.Tests;

public class XemuTests : TestFiles
{
    [Fact]
    public void LocFallsBackToThePrimaryLanguageEnglishAndTheKey()
    {
        // Loc keeps the chosen language in shared state, so the finally block resets it to English
        // for the other tests.
        try
        {
            Assert.Equal(["English", "Deutsch"], Loc.Languages.Select(l => l.Name));
            // A regional code falls back to its primary language, de.
            Loc.Use("de-AT");
            Assert.Equal(("de", "Spielen"), (Loc.Current.Code, Loc.T("Common.Play")));
            // Language codes match without case.
            Loc.Use("EN-gb");
            Assert.Equal("en", Loc.Current.Code);
            Loc.Use("xx");
            Assert.Equal("en", Loc.Current.Code);
            Assert.Equal("English", Loc.Current.Name);
            // An unknown key comes back as the key itself.
            Assert.Equal("No.Such.Key", Loc.T("No.Such.Key"));
            Assert.Equal("5 games", Loc.T("Library.ManyGames", 5));
        }
        finally { Loc.Use("en"); }
    }

    [Fact]
    public void CommandLineSplitsOnUnquotedSpaces()
    {
        Assert.Equal(["-machine", "xbox,short-animation=on", "a b", "c"],
            CommandLine.Split(" -machine  xbox,short-animation=on \"a b\" \"\" c"));
        Assert.Empty(CommandLine.Split(null));
    }

    [Fact]
    public void SystemFileCheckKnowsEachSize()
    {
        // The accepted sizes are a boot ROM of exactly 512 bytes, a BIOS of 256 KiB and a hard
        // disk of 1 MiB. The boot ROM and BIOS messages carry the wrong size.
        Assert.Null(SystemFile.Check(SystemFile.BootRom, WriteFile("mcpx.bin", 512)));
        Assert.Null(SystemFile.Check(SystemFile.Bios, WriteFile("bios.bin", 256 * 1024)));
        Assert.Null(SystemFile.Check(SystemFile.HardDisk, WriteFile("hdd.img", 1024 * 1024)));
        Assert.Equal(Loc.T("Setup.WrongBootRom", 511), SystemFile.Check(SystemFile.BootRom, WriteFile("short.bin", 511)));
        Assert.Equal(Loc.T("Setup.WrongBios", 300000), SystemFile.Check(SystemFile.Bios, WriteFile("odd.bin", 300000)));
        Assert.Equal(Loc.T("Setup.WrongHardDisk"), SystemFile.Check(SystemFile.HardDisk, WriteFile("small.img", 1000)));
        Assert.Equal(Loc.T("Setup.Missing"), SystemFile.Check(SystemFile.Bios, PathOf("none.bin")));
    }

    private XemuConfig Config() =>
        new(Options.Create(new XemuOptions { InstallDirectory = PathOf("xemu") }), Database);

    [Fact]
    public void ReadGlobalTakesTheFileAndKeepsDefaults()
    {
        Directory.CreateDirectory(PathOf("xemu"));
        File.WriteAllText(PathOf("xemu", "xemu.toml"),
            "[display]\nrenderer = 'VULKAN'\n[display.quality]\nsurface_scale = 2\n[audio]\nvolume_limit = 1\n[sys]\nmem_limit = 128\n");

        var settings = Config().ReadGlobal();

        // volume_limit 1 is read as 1.0 and mem_limit as the string "128". vsync is absent from
        // the file and keeps its default of true.
        Assert.Equal(("VULKAN", 2, 1.0, "128", true), (settings.Renderer, settings.SurfaceScale, settings.VolumeLimit, settings.MemoryLimit, settings.Vsync));
        Assert.Null(settings.Port1);
    }

    [Fact]
    public void PrepareWritesTheGlobalAndTheGameFiles()
    {
        Directory.CreateDirectory(PathOf("xemu"));
        File.WriteAllText(PathOf("xemu", "xemu.toml"), "[general]\nshow_welcome = true\n[input.bindings]\nport1 = 'pad'\n");
        new PathStore(Database, SystemFile.Bios).Set("/bios.bin");
        var config = Config();

        // Without game settings, Prepare returns the global path and rewrites that file:
        // show_welcome is turned off and the BIOS saved in PathStore is set.
        Assert.Equal(config.GlobalPath, config.Prepare("4D530004-1", null));
        var global = Tomlyn.Toml.ToModel(File.ReadAllText(config.GlobalPath));
        Assert.Equal(false, ((Tomlyn.Model.TomlTable)global["general"])["show_welcome"]);
        Assert.Equal("/bios.bin", Value(global, "sys", "files", "flashrom_path"));
        Assert.False(Directory.Exists(PathOf("configs")));

        var own = config.Prepare("4D530004-1", new GameSettings { SurfaceScale = 3, ExtraArguments = "-s" });
        Assert.Equal(PathOf("configs", "4D530004-1.toml"), own);
        var game = Tomlyn.Toml.ToModel(File.ReadAllText(own));
        // Tomlyn returns integers as long. The game file keeps the global bindings and BIOS and
        // adds its own scale.
        Assert.Equal(3L, Value(game, "display", "quality", "surface_scale"));
        Assert.Equal("pad", Value(game, "input", "bindings", "port1"));
        Assert.Equal("/bios.bin", Value(game, "sys", "files", "flashrom_path"));
        Assert.DoesNotContain("surface_scale", File.ReadAllText(config.GlobalPath));
    }

    private static object Value(Tomlyn.Model.TomlTable table, params string[] keys) =>
        keys[..^1].Aggregate(table, (t, key) => (Tomlyn.Model.TomlTable)t[key])[keys[^1]];

    [Fact]
    public void MissingSystemFilesNamesWhatIsNotThere()
    {
        Directory.CreateDirectory(PathOf("xemu"));
        File.WriteAllText(PathOf("xemu", "xemu.toml"), $"[sys.files]\nbootrom_path = '{WriteFile("mcpx.bin", 512)}'\nhdd_path = '{PathOf("gone.img")}'\n");
        new PathStore(Database, SystemFile.Bios).Set(PathOf("gone.bin"));

        // The boot ROM exists with the right size, so only the missing BIOS and hard disk are
        // named, in that order.
        Assert.Equal([Loc.T("Setup.Bios"), Loc.T("Setup.HardDisk")], Config().MissingSystemFiles());
    }
}
