/*
 * Turns file system activity in the library's folders into a single Changed notification. Restart
 * builds one watcher per existing target folder. Each relevant event pushes a one-shot timer back,
 * so Changed fires once things have been quiet for 1.5 seconds. A second timer rebuilds the
 * watchers when the set of existing folders changes. Timer threads share the targets, the
 * available set and the watcher list, so these are used only under the lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace XemuManager.Core.LibraryManager;

/// <summary>
/// Watches the game folders and the folders holding single game files, so the library finds out
/// about changes without anyone pressing Refresh.
///
/// A copy, a download or a save lands in a quick succession of events, so the library is asked for
/// once things have gone quiet rather than on every event.
/// </summary>
public sealed class LibraryWatcher : IDisposable
{
    private static readonly TimeSpan QuietTime = TimeSpan.FromSeconds(1.5);
    private static readonly TimeSpan DriveCheck = TimeSpan.FromSeconds(30);
    
    private readonly object _lock = new();
    private readonly List<FileSystemWatcher> _watchers = [];
    /// <summary>
    /// Maps each folder to whether its sub-folders are watched too.
    /// </summary>
    private Dictionary<string, bool> _targets = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds the target folders that existed at the last rebuild, which CheckDrives compares
    /// against.
    /// </summary>
    private HashSet<string> _available = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Set by Dispose, so a drive check still running then builds no new watchers.</summary>
    private bool _disposed;
    
    private readonly Timer _quiet;
    private readonly Timer _drives;

    public LibraryWatcher() {
        // The timer is created without a due time, so it stays idle until Schedule sets one.
        _quiet = new Timer(_ => Changed?.Invoke());
        _drives = new Timer(_ => CheckDrives(), null, DriveCheck, DriveCheck);
    }

    /// <summary>Something in a watched place may have changed.</summary>
    public event Action? Changed;

    /// <summary>
    /// Watches the given folders together with their sub-folders, and the folders holding the given
    /// files without theirs.
    /// </summary>
    public void Watch(IEnumerable<string> folders, IEnumerable<string> files)
    {
        var targets = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        foreach (var file in files)
        {
            var folder = Path.GetDirectoryName(file);
            // A bare file name has no folder part and is skipped.
            if (folder is {Length: > 0}) targets[folder] = false;
        }

        // Folders are applied after the file folders, so a folder given both ways is watched with
        // its sub-folders.
        foreach (var folder in folders)
            targets[folder] = true;

        lock (_lock)
        {
            _targets = targets;
            Restart();
        }
    }

    /// <summary>
    /// A watched folder can appear or vanish, e.g. with its drive — either way the watchers have to
    /// be rebuilt.
    /// </summary>
    public void CheckDrives()
    {
        lock (_lock)
        {
            // Returns early once disposed, or when the folders that exist now are the same ones that
            // existed at the last rebuild.
            if (_disposed || _available.SetEquals(_targets.Keys.Where(Directory.Exists))) return;
            Restart();
        }

        // A folder that appeared or vanished changes what the library holds, so a refresh is
        // scheduled once the lock is released.
        Schedule();
    }

    /// <summary>
    /// Callers hold the lock; the old watchers are disposed before new ones are created.
    /// </summary>
    private void Restart()
    {
        foreach (var watcher in _watchers) watcher.Dispose();
        _watchers.Clear();
        
        _available = new HashSet<string>(_targets.Keys.Where(Directory.Exists), StringComparer.OrdinalIgnoreCase);

        foreach (var folder in _available)
        {
            try
            {
                var watcher = new FileSystemWatcher(folder);
                watcher.IncludeSubdirectories = _targets[folder];
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;
                watcher.Created += OnEvent;
                watcher.Deleted += OnEvent;
                watcher.Changed += OnEvent;
                watcher.Renamed += OnRenamed;
                // An error such as a full event buffer means events may have been lost, so a
                // refresh is scheduled.
                watcher.Error += (_, _) => Schedule();
                
                watcher.EnableRaisingEvents = true;
                _watchers.Add(watcher);
            }

            // The folder may go away between the check above and now.
            catch (Exception e) when (e is IOException or ArgumentException or UnauthorizedAccessException)
            {
            }
        }
    }

    private void OnEvent(object sender, FileSystemEventArgs e)
    {
        if (Matters(e.FullPath)) Schedule();
    }

    private void OnRenamed(object sender, RenamedEventArgs e)
    {
        // Both names are checked, so renaming a game file to a non-game name, or the reverse,
        // still counts.
        if (Matters(e.FullPath) || Matters(e.OldFullPath)) Schedule();
    }

    /// <summary>Game files matter, and so do paths without an extension, which are taken for folders.</summary>
    private static bool Matters(string path)
        => GameLibrary.IsGameFile(path) || !Path.HasExtension(path);

    /// <summary>
    /// Each call resets the due time, so a burst of events ending at time t fires Changed once at t
    /// plus 1.5 seconds; the infinite period keeps it from repeating.
    /// </summary>
    private void Schedule()
        => _quiet.Change(QuietTime, Timeout.InfiniteTimeSpan);
    
    public void Dispose()
    {
        _drives.Dispose();
        _quiet.Dispose();
        lock (_lock)
        {
            _disposed = true;
            foreach (var watcher in _watchers)
                watcher.Dispose();
            _watchers.Clear();
        }
    }
}
