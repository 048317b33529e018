/*
 * Drives the emulator page: which xemu is installed, and the install or update from the newest
 * release with the download's progress. A failed install is shown as an alert and leaves the
 * version as it was.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using XemuManager.Core.DownloadManager.FileDownloader;
using XemuManager.Core.Localization;
using XemuManager.Core.Xemu;

namespace XemuManager.Desktop.ViewModels;

public partial class EmulatorViewModel(XemuInstaller installer) : ObservableObject
{
    [ObservableProperty]
    private string _versionText = "";

    [ObservableProperty]
    private string _installText = "";

    [ObservableProperty]
    private bool _isInstalling;

    /// <summary>From 0 to 1, or 0 while the size of the download is unknown.</summary>
    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    private string _progressText = "";

    /// <summary>Shows the installed version, or that there is none.</summary>
    public void Load()
    {
        string? version = installer.InstalledVersion();
        VersionText = version is null ? Loc.T("Emulator.NotInstalled") : Loc.T("Emulator.Installed", version);
        InstallText = Loc.T(version is null ? "Emulator.Install" : "Emulator.Update");
    }

    [RelayCommand]
    private async Task InstallAsync()
    {
        IsInstalling = true;
        Progress = 0;
        ProgressText = "";
        try
        {
            await installer.InstallAsync(progress: new Progress<DownloadProgress>(Show));
        }
        catch (Exception ex)
        {
            await Dialogs.AlertAsync(Loc.T("Emulator.InstallFailed"), ex.Message);
        }
        finally
        {
            IsInstalling = false;
            Load();
        }
    }

    private void Show(DownloadProgress progress)
    {
        Progress = progress.TotalBytes is long total and > 0 ? (double)progress.BytesReceived / total : 0;
        ProgressText = Loc.T("Emulator.Downloaded", progress.BytesReceived / 1048576.0);
    }
}
