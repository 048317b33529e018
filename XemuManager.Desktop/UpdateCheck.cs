/*
 * Compares the installed emulator version with the latest one and, when they differ, offers to
 * open the emulator page. A static flag shared by every instance allows one attempt per process,
 * and a preference lets the user turn the check off.
 */
using XemuManager.Core.Localization;
using XemuManager.Core.Xemu;

namespace XemuManager.Desktop;

/// <summary>Offers an emulator update once per launch.</summary>
public class UpdateCheck(XemuInstaller installer)
{
    static bool _done;

    /// <summary>Whether the user allowed the online check.</summary>
    public static bool Enabled
    {
        get => Preferences.Default.Get("checkUpdates", true);
        set => Preferences.Default.Set("checkUpdates", value);
    }

    /// <summary>Looks for an update once, right after startup, and offers to open the emulator page.</summary>
    public async Task RunOnceAsync()
    {
        if (_done || !Enabled)
            return;
        // The flag is set before the network call, so a failed check is not retried this launch.
        _done = true;

        try
        {
            var installed = installer.InstalledVersion();
            // Without an identified installed version there is nothing to compare.
            if (installed is null or "unknown version")
                return;

            var latest = await installer.LatestVersionAsync();
            if (latest == installed)
                return;

            if (await Shell.Current.DisplayAlertAsync(Loc.T("Update.Title", latest), Loc.T("Update.Message", installed),
                    Loc.T("Update.Open"), Loc.T("Update.Later")))
                await Shell.Current.GoToAsync($"//{nameof(Views.EmulatorPage)}");
        }
        // The check is a courtesy: no network never gets in the user's way
        catch (Exception) { }
    }
}
