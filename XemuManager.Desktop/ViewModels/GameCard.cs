/*
 * One game as the library shows it: the image's metadata, its cover, and the profile state that
 * LibraryViewModel lays over it after each scan.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using XemuManager.Core.LibraryManager;

namespace XemuManager.Desktop.ViewModels;

public partial class GameCard(XboxMetaData game) : ObservableObject, ILibraryItem
{
    public XboxMetaData Game { get; } = game;

    /// <summary>The path of the cover image, or null while there is none.</summary>
    [ObservableProperty]
    private string? _coverImage;

    [ObservableProperty]
    private bool _isFavorite;

    [ObservableProperty]
    private bool _isSelected;

    public DateTime? LastPlayed { get; set; }
    public bool IsMissing { get; init; }
    public long AddedAt { get; init; }

    public string Title => Game.Title;
    public string FilePath => Game.FilePath;
    public string TitleId => Game.TitleId;

    /// <summary>A game whose file is gone can't be played.</summary>
    public bool NeedsAttention => IsMissing;

    public static GameCard From(LibraryGame game) =>
        new(game.Metadata) { IsMissing = game.IsMissing, AddedAt = game.AddedAt };
}
