/*
 * Read-only view of a library game, with favorite, last-played, added and attention fields that
 * match the library filters and sorts.
 */
namespace XemuManager.Core.LibraryManager;

public interface ILibraryItem
{
    string Title { get; }
    string FilePath { get; }
    string TitleId { get; }
    bool IsFavorite { get; }
    DateTime? LastPlayed { get; }
    long AddedAt { get; }
    bool NeedsAttention { get; }
}
