/*
 * Stores the colour choice and applies it. The app theme is set from the choice, then every named
 * colour resource is overwritten with the dark or light value that matches the theme the app
 * resolved. Saved defaults to 0, dark.
 */
namespace XemuManager.Desktop;

/// <summary>Switches between the dark and light palettes of Colors.xaml.</summary>
public static class Theme
{
    const string PreferenceKey = "theme";

    /// <summary>The saved choice: 0 dark, 1 light, 2 follows the system.</summary>
    public static int Saved => Preferences.Default.Get(PreferenceKey, 0);

    /// <summary>Applies the choice to the running app.</summary>
    public static void Apply(Application app, int choice)
    {
        Preferences.Default.Set(PreferenceKey, choice);
        // Any value other than 1 or 2, including an unknown saved one, falls back to dark.
        app.UserAppTheme = choice switch
        {
            1 => AppTheme.Light,
            2 => AppTheme.Unspecified,
            _ => AppTheme.Dark,
        };

        // RequestedTheme returns UserAppTheme when one is set, otherwise the system theme. So
        // choice 2 on a light system takes the light column.
        var light = app.RequestedTheme == AppTheme.Light;
        foreach (var (name, dark, lightHex) in Colors)
            app.Resources[name] = Color.FromArgb(light ? lightHex : dark);
    }

    /// <summary>
    /// Each name replaces the app resource of the same key. Both columns are hex strings parsed by
    /// Color.FromArgb, and the accent stays the same in both.
    /// </summary>
    static readonly (string Name, string Dark, string Light)[] Colors =
    [
        ("XBackground", "#0F1311", "#F4F7F4"),
        ("XSidebar", "#0B0E0C", "#E8EDE9"),
        ("XSurface", "#151A17", "#FFFFFF"),
        ("XSelected", "#1C231F", "#D6E0D8"),
        ("XLine", "#29322D", "#D5DDD7"),
        ("XLineStrong", "#3A4640", "#B4C1B8"),
        ("XText", "#E9EFEA", "#141A16"),
        ("XTextSoft", "#B7C2BA", "#3F4B43"),
        ("XTextMuted", "#9AA79F", "#5A675E"),
        ("XAccent", "#9BF00B", "#9BF00B"),
        // The accent as a legible color for text standing on the background
        // rather than on the accent itself, like warnings and progress numbers
        ("XAccentText", "#9BF00B", "#3D6B00"),
        ("XOnAccent", "#0B1208", "#0B1208"),
        ("XAccentSoft", "#1E3309", "#E3F6C6"),
        ("XNotice", "#14260F", "#EEF9DF"),
        ("XNoticeLine", "#2F5A14", "#B7DC88"),
        ("XWarning", "#FF7A59", "#B23A1C"),
        ("XWarningSoft", "#3A1C14", "#FFE3DB"),
        ("XDanger", "#F28B82", "#B3261E"),
    ];
}
