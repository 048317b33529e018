/*
 * Starts a game only after the checks in CanStartAsync pass. Those checks refuse when the emulator
 * is already running, the image file is gone, or no emulator is installed. They ask for
 * confirmation when the image is not a plain XISO or when system files are missing. After starting
 * the runner, PlayAsync waits at most five seconds: an early exit with a nonzero code is reported,
 * and any exception becomes an alert.
 */
using XemuManager.Core.Localization;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Xemu;

namespace XemuManager.Desktop;

/// <summary>Starts a game and reports trouble to the user.</summary>
public class GamePlayer(GameRunner runner, XemuInstaller installer, XemuConfig config)
{
    /// <summary>If the emulator has not gone in a few seconds, it is running.</summary>
    static readonly TimeSpan StartupTime = TimeSpan.FromSeconds(5);

    public async Task PlayAsync(XboxMetaData game)
    {
        try
        {
            if (!await CanStartAsync(game))
                return;

            var exit = runner.Start(game);
            // quick is true only when the emulator ended within StartupTime. A later exit is never
            // awaited, so its code is never reported.
            var quick = await Task.WhenAny(exit, Task.Delay(StartupTime)) == exit;

            if (quick && await exit != 0)
                await Dialogs.AlertAsync(Loc.T("Play.ClosedTitle"), Loc.T("Play.ClosedMessage", await exit));
        }
        catch (Exception e)
        {
            await Dialogs.AlertAsync(Loc.T("Play.Failed"), e.Message);
        }
    }

    async Task<bool> CanStartAsync(XboxMetaData game)
    {
        if (runner.IsRunning)
            return await RefuseAsync(Loc.T("Play.RunningTitle"), Loc.T("Play.RunningMessage"));

        if (!File.Exists(game.FilePath))
            return await RefuseAsync(Loc.T("Play.NotFoundTitle"), Loc.T("Play.NotFoundMessage", game.FilePath));

        if (installer.InstalledVersion() is null)
            return await RefuseAsync(Loc.T("Emulator.NotInstalled"), Loc.T("Play.InstallFirst"));

        // Cancelling either confirmation stops the start, and the checks run in this order, so a
        // refusal comes first.
        if (game.ImageType != ImageType.Xiso && !await AskAsync(
            Loc.T("Play.RedumpTitle"), Loc.T("Play.RedumpMessage")))
            return false;

        var missing = config.MissingSystemFiles();
        return missing.Count == 0 || await AskAsync(Loc.T("Play.MissingTitle"),
            Loc.T("Play.MissingMessage", string.Join(", ", missing)));
    }

    static async Task<bool> RefuseAsync(string title, string message)
    {
        await Dialogs.AlertAsync(title, message);
        return false;
    }

    static Task<bool> AskAsync(string title, string message)
    {
        return Shell.Current.DisplayAlertAsync(title, message,
            Loc.T("Play.StartAnyway"), Loc.T("Common.Cancel"));
    }
}
