/*
 * Reads and writes per-game profiles, keyed by title id and disc number, using a fresh database
 * context for each call; the settings travel as a JSON string that SettingsOf and ToJson convert
 * to and from the settings model.
 */
using System.Text.Json;
using XemuManager.Core.Data;
using XemuManager.Core.Xemu;

namespace XemuManager.Core.LibraryManager;

/// <summary>
/// Per-game settings in the library database. The settings model is kept as JSON inside its
/// key's row.
/// </summary>
public class GameProfileStore(LibraryDatabase database)
{
    /// <summary>The game's settings are stored under this.</summary>
    public static string KeyOf(XboxMetaData game) => $"{game.TitleId}-{game.DiscNumber}";

    /// <summary>The game's profile — a blank one if it has none yet.</summary>
    public GameProfile Load(string key)
    {
        using var db = database.Open();
        // A missing key yields a new, unsaved profile, so callers never get null; nothing is
        // written until Save.
        return db.Profiles.Find(key) ?? new GameProfile { Key = key };
    }

    public Dictionary<string, GameProfile> LoadAll()
    {
        using var db = database.Open();
        return db.Profiles.ToDictionary(p => p.Key);
    }

    public void Save(GameProfile profile)
    {
        using var db = database.Open();
        // Each call uses its own context, so the profile passed in is detached; the existence
        // check picks Update for a known key and Add for a new one.
        if (db.Profiles.Any(p => p.Key == profile.Key))
            db.Profiles.Update(profile);
        else
            db.Profiles.Add(profile);
        db.SaveChanges();
    }

    public static GameSettings? SettingsOf(GameProfile profile)
        => profile.SettingsJson is null ? null : JsonSerializer.Deserialize<GameSettings>(profile.SettingsJson);

    public static string ToJson(GameSettings settings)
        => JsonSerializer.Serialize(settings);
}
