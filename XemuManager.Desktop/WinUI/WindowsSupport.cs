/*
 * Watches volume devices through a WinRT DeviceWatcher and asks the library to recheck drives when
 * one appears or disappears, opens folders through the Windows launcher and lets the user choose a
 * folder with the system's folder picker on the program's window. Start must run once
 * to begin watching; additions reported before the initial enumeration completes are ignored,
 * since they are the devices already present.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Platform;

namespace XemuManager.Desktop.WinUI;

/// <summary>
/// Tells the library a drive has come or gone, by watching for volumes appearing
/// on the computer.
/// </summary>
public class WindowsDriveNotifier : IDriveNotifier
{
    private readonly LibraryWatcher _library;
    private DeviceWatcher? _devices;
    private bool _ready;

    /// <summary>Enabled volumes: where a plugged-in disk shows up.</summary>
    private const string Volumes =
        "System.Devices.InterfaceClassGuid:=\"{53F5630D-B6BF-11D0-94F2-00A0C91EFB8B}\""
        + " AND System.Devices.InterfaceEnabled:=System.StructuredQueryType.Boolean#True";

    public WindowsDriveNotifier(LibraryWatcher library) => _library = library;

    public void Start()
    {
        // A second call returns here, so handlers are never attached twice and only one watcher
        // runs.
        if (_devices is not null)
            return;
        _devices = DeviceInformation.CreateWatcher(Volumes, null, DeviceInformationKind.DeviceInterface);
        _devices.Added += (_, _) =>
        {
            if (_ready)
                _ = CheckAsync();   // the drive shows up before it is readable
        };
        _devices.Removed += (_, _) => _ = CheckAsync();
        _devices.Updated += (_, _) => { };   // a renamed volume changes nothing
        _devices.EnumerationCompleted += (_, _) => _ready = true;   // before this they are just the ones there already
        _devices.Start();
    }

    private async Task CheckAsync()
    {
        // Each wait follows the previous check, so the checks run at about 0, 2 and 7 seconds
        // after the event.
        foreach (int wait in new[] { 0, 2, 5 })   // the drive takes a little to settle
        {
            await Task.Delay(TimeSpan.FromSeconds(wait));
            _library.CheckDrives();
        }
    }
}

/// <summary>Shows a folder in File Explorer with Windows itself.</summary>
public class WindowsFolderOpener : IFolderOpener
{
    public async Task OpenAsync(string folder) =>
        await Windows.System.Launcher.LaunchFolderPathAsync(folder);
}

/// <summary>Asks for a folder with the system's folder picker, over the program's window.</summary>
public class WindowsFolderPicker : IFolderPicker
{
    public async Task<string?> PickAsync()
    {
        var picker = new FolderPicker();
        picker.FileTypeFilter.Add("*");
        // A picker started from a desktop program has to be told which window it belongs to.
        var window = (Microsoft.UI.Xaml.Window)Microsoft.Maui.Controls.Application.Current!.Windows[0].Handler!.PlatformView!;
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(window));
        var folder = await picker.PickSingleFolderAsync();
        return folder?.Path;
    }
}
