/*
 * Holds the settings page state: folder and file path lists read from two path stores over the
 * library database, plus the theme, update-check and language choices. The constructor seeds the
 * three choices from their saved values, but the lists stay empty until Load runs. Every add or
 * remove writes to the store first and then calls Load, so the lists always mirror what the store
 * returns. Changes to the three choices take effect at once through the generated change hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Localization;
using XemuManager.Core.Platform;

namespace XemuManager.Desktop.ViewModels;

/// <summary>The library paths and the look of the app.</summary>
public partial class SettingsViewModel : ObservableObject
{
    private readonly PathStore _folders;
    private readonly PathStore _files;
    private readonly IFolderPicker _folderPicker;

    [ObservableProperty]
    private List<string> folders = new();

    [ObservableProperty]
    private List<string> files = new();

    /// <summary>Dark, light or the system's.</summary>
    [ObservableProperty]
    private int _themeIndex;

    /// <summary>Whether the update check is on.</summary>
    [ObservableProperty]
    private bool _checkUpdates;

    /// <summary>The index of the interface language in <see cref="Loc.Languages"/>.</summary>
    [ObservableProperty]
    private int _languageIndex;

    /// <summary>Names shown for pick the language, in the same order.</summary>
    public List<string> LanguageNames { get; } =
        Loc.Languages.Select(language => language.Name).ToList();

    public List<string> ThemeNames { get; }

    public SettingsViewModel(LibraryDatabase database, IFolderPicker folderPicker)
    {
        ThemeNames = [Loc.T("Settings.ThemeDark"), Loc.T("Settings.ThemeLight"), Loc.T("Settings.ThemeSystem")];
        _folderPicker = folderPicker;
        _folders = PathStore.Folders(database);
        _files = PathStore.Files(database);
        // Assigning through the generated property runs OnThemeIndexChanged whenever the saved
        // index differs from the default 0, so construction already applies the theme.
        ThemeIndex = Theme.Saved;
        CheckUpdates = UpdateCheck.Enabled;
        // IndexOf gives -1 when the current language is not listed, and the hook's guard then
        // ignores it; a match also returns early in the hook because it equals Loc.Current.
        LanguageIndex = Loc.Languages.ToList().IndexOf(Loc.Current);
    }

    public void Load()
    {
        // New list instances replace the old ones, so the bindings get a property change; editing
        // a List in place would not notify them.
        Folders = _folders.Load();
        Files = _files.Load();
    }

    [RelayCommand]
    private async Task AddFolderAsync()
    {
        try
        {
            string? path = await _folderPicker.PickAsync();
            if (path is null)
                return;
            _folders.Add(path);
            Load();
        }
        catch (Exception ex)
        {
            // Any failure from picking, storing or reloading ends here as an alert with the
            // exception text, and the command does not rethrow.
            await Dialogs.AlertAsync(Loc.T("Settings.FolderFailed"), ex.Message);
        }
    }

    [RelayCommand]
    private void RemoveFolder(string? folder)
    {
        _folders.Remove(folder!);
        Load();
    }

    [RelayCommand]
    private void RemoveFile(string? file)
    {
        _files.Remove(file!);
        Load();
    }

    // Change the look as soon as the tap is made, no extra button needed.
    partial void OnThemeIndexChanged(int value)
    {
        if (value >= 0)
            Theme.Apply(Application.Current, value);
    }

    // Turn the update check off and on.
    partial void OnCheckUpdatesChanged(bool value) =>
        UpdateCheck.Enabled = value;

    // Switch the interface to the chosen language.
    partial void OnLanguageIndexChanged(int value)
    {
        if (value < 0 || Loc.Languages[value] == Loc.Current)
            return;
        string code = Loc.Languages[value].Code;
        _ = Application.Current!.Dispatcher.Dispatch(async () => await AppLanguage.ChangeAsync(code));
    }
}
