/*
 * Starts the installed emulator on a disc image with the configuration file to use; the extra
 * arguments come last, so they can add to or override what comes before.
 */
using System.Diagnostics;
using Microsoft.Extensions.Options;
using XemuManager.Core.LibraryManager;

namespace XemuManager.Core.Xemu;

public class XemuLauncher(IOptions<XemuOptions> options)
{
    public Process Launch(XboxMetaData game, bool nogui, string configPath, List<string> arguments)
    {
        string directory = options.Value.InstallDirectory;
        ProcessStartInfo start = new(Path.Combine(directory, XemuPlatform.Current.Executable))
        {
            WorkingDirectory = directory,
            UseShellExecute = false,
        };
        start.ArgumentList.Add("-config_path");
        start.ArgumentList.Add(configPath);
        start.ArgumentList.Add("-dvd_path");
        start.ArgumentList.Add(game.FilePath);
        // Without a window: QEMU's display switched off.
        if (nogui)
        {
            start.ArgumentList.Add("-display");
            start.ArgumentList.Add("none");
        }
        foreach (string argument in arguments)
            start.ArgumentList.Add(argument);

        return Process.Start(start) ?? throw new InvalidOperationException("xemu could not be started.");
    }
}
