/*
 * One game's profile as a row of the Profiles table: its own settings as JSON, whether it uses the
 * global ones instead, and its favourite mark and play record.
 */
namespace XemuManager.Core.Data;

public class GameProfile
{
    public string Key { get; set; } = "";

    /// <summary>A profile that was never saved plays with the global settings.</summary>
    public bool UseGlobal { get; set; } = true;

    public string? SettingsJson { get; set; }
    public bool IsFavorite { get; set; }
    public long PlayedSeconds { get; set; }
    public DateTime? LastPlayedUtc { get; set; }
}
