/*
 * Drives the setup page for the three system files xemu needs. Each SystemFileItem row carries a
 * kind string that keys both its path store in the database and the validation SystemFile.Check
 * runs. Load reads each kind's first stored path, marks the row ready only when a path exists and
 * the check returns no reason, then writes a summary. ChooseAsync filters the picker by the row's
 * extensions, rejects a file with the check's reason, and otherwise stores it and reloads every
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Storage;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Localization;
using XemuManager.Core.Xemu;

namespace XemuManager.Desktop.ViewModels;

/// <summary>
/// One of the files xemu needs to start a game: the boot ROM, the BIOS or the
/// hard disk image.
/// </summary>
public partial class SystemFileItem : ObservableObject
{
    public SystemFileItem(string kind, string title, string hint, string[] extensions)
    {
        Kind = kind;
        Title = title;
        Hint = hint;
        Extensions = extensions;
    }

    public string Kind { get; }
    public string Title { get; }
    public string Hint { get; }
    public string[] Extensions { get; }

    [ObservableProperty]
    private string _pathText = "";

    /// <summary>
    /// Raising StatusText here keeps the computed status label in step with readiness.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private bool _isReady;

    public string StatusText => IsReady ? Loc.T("Setup.Ready") : Loc.T("Setup.Required");
}

/// <summary>Shows and sets the three files needed to start a game.</summary>
public partial class SetupViewModel : ObservableObject
{
    private readonly LibraryDatabase _database;

    public SetupViewModel(LibraryDatabase database)
    {
        _database = database;
        Items =
        [
            new SystemFileItem(SystemFile.BootRom, Loc.T("Setup.BootRom"), Loc.T("Setup.BootRomHint"),
                [".bin", ".rom"]),
            new SystemFileItem(SystemFile.Bios, Loc.T("Setup.Bios"), Loc.T("Setup.BiosHint"),
                [".bin", ".rom"]),
            new SystemFileItem(SystemFile.HardDisk, Loc.T("Setup.HardDisk"), Loc.T("Setup.HardDiskHint"),
                [".qcow2", ".img"]),
        ];
    }

    public List<SystemFileItem> Items { get; }

    [ObservableProperty]
    private string _summary = "";

    /// <summary>Sets every row looking at the configured paths and checking each file.</summary>
    public void Load()
    {
        foreach (SystemFileItem item in Items)
        {
            string? path = new PathStore(_database, item.Kind).First();
            item.PathText = path ?? Loc.T("Setup.NoFile");
            // Check returns null for an accepted file and a reason string otherwise, so a stored
            // path that now fails is shown but not counted as ready.
            item.IsReady = path is not null && SystemFile.Check(item.Kind, path) is null;
        }
        int ready = Items.Count(item => item.IsReady);
        // With two of three rows ready the progress text gets 2 and 3; only three of three gives
        // the all-set text.
        Summary = ready == Items.Count ? Loc.T("Setup.AllSet") : Loc.T("Setup.Progress", ready, Items.Count);
    }

    [RelayCommand]
    private async Task ChooseAsync(SystemFileItem? item)
    {
        try
        {
            FileResult? file = await FilePicker.Default.PickAsync(new PickOptions
            {
                FileTypes = FileTypes.Of(item!.Extensions),
            });
            if (file is null)
                return;
            // The check runs before the store is touched, so a rejected file never replaces the
            // configured path.
            string? reason = SystemFile.Check(item.Kind, file.FullPath);
            if (reason is not null)
            {
                await Dialogs.AlertAsync(Loc.T("Setup.WrongTitle"), reason);
                return;
            }
            new PathStore(_database, item.Kind).Set(file.FullPath);
            Load();
        }
        catch (Exception ex)
        {
            await Dialogs.AlertAsync(Loc.T("Setup.AddFailed"), ex.Message);
        }
    }
}
