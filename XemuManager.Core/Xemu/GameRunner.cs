/*
 * Starts one game at a time and keeps its profile's play record. Start loads the game's profile
 * and has XemuConfig write the configuration to use, global or per-game. It then launches, stamps
 * the last-played time and keeps the wait task. When the process exits, the wait adds whole
 * seconds to the profile.
 */
using System.Diagnostics;
using XemuManager.Core.Data;
using XemuManager.Core.LibraryManager;

namespace XemuManager.Core.Xemu;

/// <summary>
/// Launches a game with the right settings and knows when it is running.
/// </summary>
public class GameRunner
{
    private readonly XemuLauncher launcher;
    private readonly XemuConfig config;
    private readonly GameProfileStore profiles;

    /// <summary>
    /// Null until the first launch; afterwards the last wait task, whose completion IsRunning
    /// checks.
    /// </summary>
    private Task<int>? running;

    public GameRunner(XemuLauncher launcher, XemuConfig config, GameProfileStore profiles)
    {
        this.launcher = launcher;
        this.config = config;
        this.profiles = profiles;
    }

    public bool IsRunning => running is { IsCompleted: false };

    public Task<int> Start(XboxMetaData game)
    {
        if (IsRunning)
            throw new InvalidOperationException("A game is already running. Close xemu first.");

        string key = GameProfileStore.KeyOf(game);
        GameProfile profile = profiles.Load(key);
        // A profile on global settings passes null, so Prepare returns the global file and the
        // argument list is empty.
        GameSettings? mine = profile.UseGlobal ? null : GameProfileStore.SettingsOf(profile);

        Process process = launcher.Launch(
            game, nogui: false, configPath: config.Prepare(key, mine),
            arguments: CommandLine.Split(mine?.ExtraArguments));

        profile.LastPlayedUtc = DateTime.UtcNow;
        profiles.Save(profile);

        // Assigned only after Launch returns, so a launch that throws leaves the previous state.
        return running = WaitForExitAsync(process, key);
    }

    private async Task<int> WaitForExitAsync(Process process, string key)
    {
        using (process)
        {
            Stopwatch clock = Stopwatch.StartNew();
            await process.WaitForExitAsync();

            // Reloaded rather than holding the profile across the wait.
            GameProfile profile = profiles.Load(key);
            // The cast drops fractions, so 90.7 seconds adds 90.
            profile.PlayedSeconds += (long)clock.Elapsed.TotalSeconds;
            profiles.Save(profile);

            // Read inside the using block, before the process is disposed.
            return process.ExitCode;
        }
    }
}
