/*
 * Receives a game card through Shell navigation, loads that game's stored profile, and shows
 * either its own settings or the global xemu settings as editable sections. Stats and the saved
 * profile are always re-read from the store by key instead of using the cached profile, so changes
 * made since Load are not lost or overwritten. Save writes only the UseGlobal flag and the
 * settings currently shown. The other commands act on the loaded card and return early until Load
 * has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using XemuManager.Core.Data;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Localization;
using XemuManager.Core.Platform;
using XemuManager.Core.Xemu;

namespace XemuManager.Desktop.ViewModels;

/// <summary>
/// The game detail page: one game's profile — per-game settings that override the global
/// defaults, plus its play stats.
/// </summary>
public partial class GameDetailViewModel : ObservableObject, IQueryAttributable
{
    private readonly GameProfileStore _profiles;
    private readonly XemuConfig _config;
    private readonly GameLibrary _library;
    private readonly GamePlayer _player;
    private readonly IFolderOpener _folders;
    private readonly CoverStore _covers;
    /// <summary>
    /// Set only by Load. While it is null, ShowStats, Save and ToggleFavorite return early. After
    /// loading, only its Key is used.
    /// </summary>
    private GameProfile? _profile;
    /// <summary>
    /// The settings currently shown. Save serialises this object even when UseGlobal is true.
    /// </summary>
    private GameSettings _settings = new();

    [ObservableProperty]
    private GameCard? _game;

    [ObservableProperty]
    private List<SettingSection> _sections = [];
    [ObservableProperty]
    private string _playTimeText = "";
    [ObservableProperty]
    private string _lastPlayedText = "";
    [ObservableProperty]
    private string _favoriteText = "☆";
    [ObservableProperty]
    private string _saveText = Loc.T("Detail.Save");
    [ObservableProperty]
    private bool _hasCustomCover;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(UsesOwnSettings))]
    private bool _useGlobal = true;

    /// <summary>Whether the game overrides the global settings.</summary>
    public bool UsesOwnSettings => !UseGlobal;

    public GameDetailViewModel(GameProfileStore profiles, XemuConfig config,
        GameLibrary library, GamePlayer player, IFolderOpener folders, CoverStore covers)
    {
        _profiles = profiles;
        _config = config;
        _library = library;
        _player = player;
        _folders = folders;
        _covers = covers;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // A missing "game" key, or a value that is not a GameCard, leaves the page on whatever
        // game it already had.
        if (query.TryGetValue("game", out var value) && value is GameCard card)
            Load(card);
    }

    private void Load(GameCard game)
    {
        Game = game;
        _profile = _profiles.Load(GameProfileStore.KeyOf(game.Game));
        UseGlobal = _profile.UseGlobal;
        // Save switches the label to the saved text, so it is reset here each time a game is
        // loaded.
        SaveText = Loc.T("Detail.Save");
        HasCustomCover = _covers.HasCustom(game.Game.TitleId);

        // The game's own settings, or the global ones.
        var own = GameProfileStore.SettingsOf(_profile);
        // A null result means the profile has no settings of its own, so the global settings are
        // shown as the starting values.
        ShowSettings(own ?? ReadGlobal());
        ShowStats();
    }

    /// <summary>The global xemu settings, or empty ones when they can't be read.</summary>
    private GameSettings ReadGlobal()
    {
        // Any read failure falls back to default settings so the page still opens.
        try { return _config.ReadGlobal(); }
        catch (Exception) { return new GameSettings(); }
    }

    /// <summary>Renders the settings into editable sections.</summary>
    private void ShowSettings(GameSettings settings)
    {
        _settings = settings;
        Sections = SettingSections.Build(settings);
    }

    /// <summary>Shows the play time, last-played date, and favorite star from the profile.</summary>
    public void ShowStats()
    {
        if (_profile == null)
            return;
        // Reloaded by key so values saved since Load, such as a favourite toggle or stats after
        // playing, are shown.
        var profile = _profiles.Load(_profile.Key);

        var played = TimeSpan.FromSeconds(profile.PlayedSeconds);
        // For example, 5400 seconds gives TotalHours 1.5 and uses the hours text, while 2700
        // seconds gives Minutes 45. Below one hour, Minutes is the minutes part of the span, from
        // 0 to 59.
        PlayTimeText = played.TotalHours >= 1
            ? Loc.T("Detail.Hours", played.TotalHours)
            : Loc.T("Detail.Minutes", played.Minutes);
        // The stored value is marked as UTC whatever its Kind, then converted to local time and
        // formatted as day, short month name and year.
        LastPlayedText = profile.LastPlayedUtc is { } last
            ? DateTime.SpecifyKind(last, DateTimeKind.Utc).ToLocalTime().ToString("d MMM yyyy")
            : Loc.T("Detail.Never");
        FavoriteText = profile.IsFavorite ? "★" : "☆";
    }

    [RelayCommand]
    private void Save()
    {
        if (_profile == null)
            return;
        // A fresh copy is loaded so that only UseGlobal and SettingsJson change and the other
        // stored fields stay as they were.
        var profile = _profiles.Load(_profile.Key);
        profile.UseGlobal = UseGlobal;
        profile.SettingsJson = GameProfileStore.ToJson(_settings);
        _profiles.Save(profile);
        SaveText = Loc.T("Detail.Saved");
    }

    [RelayCommand]
    private void Reset()
    {
        // Back to the global settings, and saved as such.
        UseGlobal = true;
        // The global values must be shown before Save, because Save serialises whatever _settings
        // holds.
        ShowSettings(ReadGlobal());
        Save();
    }

    [RelayCommand]
    private async Task PlayAsync()
    {
        if (Game == null)
            return;
        // Saves before launching so the stored profile matches the page. ShowStats runs after the
        // awaited launch to refresh play time and last played.
        Save();
        await _player.PlayAsync(Game.Game);
        ShowStats();
    }

    [RelayCommand]
    private void ToggleFavorite()
    {
        if (_profile == null)
            return;
        var profile = _profiles.Load(_profile.Key);
        profile.IsFavorite = !profile.IsFavorite;
        _profiles.Save(profile);
        ShowStats();
    }

    [RelayCommand]
    private async Task ChangeCoverAsync()
    {
        if (Game == null)
            return;
        try
        {
            var picked = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = Loc.T("Detail.PickCover"),
                FileTypes = FileTypes.Of(".jpg", ".jpeg", ".png"),
            });
            if (picked == null)
                return;

            _covers.SetCustom(Game.Game.TitleId, picked.FullPath);
            // The image is read back from the cover store instead of being taken from the picked
            // path.
            Game.CoverImage = _covers.Find(Game.Game.TitleId);
            HasCustomCover = true;
        }
        catch (Exception ex)
        {
            await Dialogs.AlertAsync(Loc.T("Detail.CoverFailed"), ex.Message);
        }
    }

    [RelayCommand]
    private async Task ResetCoverAsync()
    {
        if (Game == null)
            return;
        try
        {
            Game.CoverImage = null;
            _covers.RemoveCustom(Game.Game.TitleId);
            HasCustomCover = false;
            // Fetches the non-custom cover. If that fails, the catch block shows whatever Find
            // returns for the game.
            Game.CoverImage = await _covers.GetAsync(Game.Game.TitleId);
        }
        catch (Exception ex)
        {
            Game.CoverImage = _covers.Find(Game.Game.TitleId);
            await Dialogs.AlertAsync(Loc.T("Detail.CoverResetFailed"), ex.Message);
        }
    }

    [RelayCommand]
    private async Task ShowFileAsync()
    {
        var path = Game?.Game.FilePath;
        var folder = path == null ? null : Path.GetDirectoryName(path);
        // An alert is shown instead when there is no file path, the path has no directory part, or
        // the folder no longer exists.
        if (folder != null && Directory.Exists(folder))
            await _folders.OpenAsync(folder);
        else
            await Dialogs.AlertAsync(Loc.T("Detail.NoFolderTitle"), Loc.T("Detail.NoFolderMessage"));
    }

    /// <summary>Removes the game from the library list, not from the disk.</summary>
    [RelayCommand]
    private async Task RemoveAsync()
    {
        if (Game == null)
            return;

        // A game inside a watched folder would simply come back on the next scan.
        var path = Game.Game.FilePath;
        // Removal is blocked only while the file still exists inside a watched folder. A game
        // whose file is gone can still be removed.
        if (File.Exists(path) && _library.IsInFolder(path))
        {
            await Dialogs.AlertAsync(Loc.T("Detail.InFolderTitle"), Loc.T("Detail.InFolderMessage"));
            return;
        }

        try
        {
            _library.Remove(path);
            // Navigates to the library route by absolute path after removing the game.
            await Shell.Current.GoToAsync("//LibraryPage");
        }
        catch (Exception ex)
        {
            await Dialogs.AlertAsync(Loc.T("Library.RemoveFailed"), ex.Message);
        }
    }

    [RelayCommand]
    private Task BackAsync() => Shell.Current.GoToAsync("..");
}
