/*
 * Bridges GameSettings and the emulator's TOML files. ReadGlobal fills a GameSettings from the
 * global file by walking each TomlKey path. Prepare rewrites the global file on every launch,
 * filling system-file paths from the stored choices in the library database. Then, for a game with
 * its own settings, it lays them over that same table and saves the result in a separate configs
 * directory. Get and Set share the dotted-path walk, and missing files load as empty tables.
 */
using Microsoft.Extensions.Options;
using System.Reflection;
using XemuManager.Core.LibraryManager;
using Tomlyn;
using Tomlyn.Model;

namespace XemuManager.Core.Xemu;

/// <summary>
/// Reads the global <c>xemu.toml</c> and writes the configuration files a launch is handed.
/// </summary>
public class XemuConfig(IOptions<XemuOptions> options, LibraryDatabase database)
{
    public string GlobalPath => Path.Combine(options.Value.InstallDirectory, "xemu.toml");

    /// <summary>
    /// A configs folder beside the install directory, made absolute only when a game's path is
    /// built.
    /// </summary>
    private string GamesDirectory => Path.Combine(options.Value.InstallDirectory, "..", "configs");

    /// <summary>
    /// The global settings, read from <c>xemu.toml</c>.
    ///
    /// One property per setting, at whatever path <c>TomlKey</c> names it. A setting that has
    /// no line in the file yet keeps its own default.
    /// </summary>
    public GameSettings ReadGlobal()
    {
        TomlTable table = Load(GlobalPath);
        GameSettings settings = new();

        foreach ((PropertyInfo property, string key) in Mapped())
        {
            object? value = Get(table, key);
            if (value is null)
                continue;

            // Nullable types are unwrapped first; tables and arrays are not IConvertible and are
            // skipped, leaving the default.
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (value is IConvertible)
                property.SetValue(settings, Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture));
        }

        return settings;
    }

    /// <summary>
    /// Writes the files xemu is launched with, and returns the one it should be launched with:
    /// the global copy, or the game's own choices on top of it.
    ///
    /// The game's copy is kept under the game's key in the configs directory.
    /// </summary>
    public string Prepare(string gameKey, GameSettings? settings)
    {
        TomlTable global = Load(GlobalPath);

        // Forced off on every launch, whatever the file held.
        Set(global, "general.show_welcome", false);

        // A stored path wins over the file's value; a kind with none stored keeps what the file
        // already had.
        foreach ((string kind, string key) in SystemFiles)
            if (new PathStore(database, kind).First() is { } path)
                Set(global, key, path);

        // Saved before the game's values are laid on, so the global file never receives them while
        // the game's file inherits these paths.
        Save(GlobalPath, global);

        if (settings is null)
            return GlobalPath;

        // Ints are widened to long so they are stored as TOML integers; null values are skipped,
        // leaving the global value in place.
        foreach ((PropertyInfo property, string key) in Mapped())
            if (property.GetValue(settings) is { } value)
                Set(global, key, value is int i ? (long)i : value);

        // A key k gives configs/k.toml beside the install directory, resolved to an absolute path.
        string gamePath = Path.GetFullPath(Path.Combine(GamesDirectory, gameKey + ".toml"));
        Save(gamePath, global);
        return gamePath;
    }

    /// <summary>
    /// Names the system files that the global configuration points at but that are not really there.
    /// </summary>
    public List<string> MissingSystemFiles()
    {
        TomlTable global = Load(GlobalPath);

        return SystemFiles
            .Where(file =>
            {
                // The stored path is preferred over the file's; only existence is checked here,
                // not the size rules of SystemFile.Check.
                string path = new PathStore(database, file.Kind).First() ?? Get(global, file.Key) as string ?? "";
                return path.Length == 0 || !File.Exists(path);
            })
            .Select(file => SystemFile.NameOf(file.Kind))
            .ToList();
    }

    private static readonly (string Kind, string Key)[] SystemFiles =
    [
        (SystemFile.BootRom, "sys.files.bootrom_path"),
        (SystemFile.Bios, "sys.files.flashrom_path"),
        (SystemFile.HardDisk, "sys.files.hdd_path"),
    ];

    // The properties that have been named for a TOML path, and that path
    private static IEnumerable<(PropertyInfo Property, string Key)> Mapped() =>
        typeof(GameSettings).GetProperties()
            .Select(p => (Property: p, Attribute: p.GetCustomAttribute<TomlKeyAttribute>()))
            .Where(x => x.Attribute is not null)
            .Select(x => (x.Property, x.Attribute!.Key));

    private static TomlTable Load(string path) =>
        File.Exists(path) ? Toml.ToModel(File.ReadAllText(path)) : [];

    private static void Save(string path, TomlTable table)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, Toml.FromModel(table));
    }

    /// <summary>
    /// Any missing or non-table segment before the last yields null, the same as a missing final
    /// key.
    /// </summary>
    private static object? Get(TomlTable table, string key)
    {
        string[] parts = key.Split('.');

        foreach (string part in parts[..^1])
        {
            if (!table.TryGetValue(part, out object? sub) || sub is not TomlTable t)
                return null;

            table = t;
        }

        return table.TryGetValue(parts[^1], out object? value) ? value : null;
    }

    // Tables missing along the way are created.
    private static void Set(TomlTable table, string key, object value)
    {
        string[] parts = key.Split('.');

        foreach (string part in parts[..^1])
        {
            // A value that is not a table is replaced by an empty table, discarding it.
            if (!table.TryGetValue(part, out object? sub) || sub is not TomlTable t)
                table[part] = t = [];

            table = t;
        }

        table[parts[^1]] = value;
    }
}
