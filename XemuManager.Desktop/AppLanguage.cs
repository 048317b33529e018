/*
 * Keeps the interface language in preferences and hands it to Loc. Changing the language rebuilds
 * the whole shell, because pages read their text only when they are created.
 */
using XemuManager.Core.Localization;

namespace XemuManager.Desktop;

/// <summary>Picks the interface language, keeps it between launches and
/// restarts the shell so every page picks it up.</summary>
public static class AppLanguage
{
    const string PreferenceKey = "language";

    /// <summary>Applies the saved language, the system one otherwise.</summary>
    public static void LoadSaved() =>
        Loc.Use(Preferences.Default.Get(
            PreferenceKey, System.Globalization.CultureInfo.CurrentUICulture.Name));

    /// <summary>Switches language and restarts the shell.</summary>
    public static async Task ChangeAsync(string code)
    {
        Preferences.Default.Set(PreferenceKey, code);
        Loc.Use(code);
        // A new shell recreates every page, so each TrExtension text is looked up again in the new
        // language.
        Application.Current!.Windows[0].Page = new AppShell();
        // A fresh shell opens on its first tab, Library, so this returns the user to Settings.
        await Shell.Current.GoToAsync($"//{nameof(Views.SettingsPage)}");
    }

    /// <summary>Reading direction for the current language.</summary>
    public static FlowDirection Direction =>
        Loc.Current.IsRightToLeft
            ? FlowDirection.RightToLeft
            : FlowDirection.LeftToRight;
}
