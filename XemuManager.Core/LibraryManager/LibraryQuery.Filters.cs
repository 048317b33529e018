/*
 * Filter and sort choices for library listings; All and Title come first, so they are the
 * defaults.
 */
namespace XemuManager.Core.LibraryManager;

public enum LibraryFilter { All, Favorites, RecentlyPlayed, NeedsAttention }
public enum LibrarySort   { Title, LastPlayed, DateAdded }

public static partial class LibraryQuery
{
    /// <summary>Whether a game belongs in the view the filter names.</summary>
    private static bool Matches(ILibraryItem game, LibraryFilter filter) => filter switch
    {
        LibraryFilter.Favorites => game.IsFavorite,
        LibraryFilter.RecentlyPlayed => game.LastPlayed is not null,
        LibraryFilter.NeedsAttention => game.NeedsAttention,
        _ => true,
    };
}
