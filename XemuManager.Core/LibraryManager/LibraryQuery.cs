/*
 * Filters library items by view and by search term, then sorts them into a new list.
 */
namespace XemuManager.Core.LibraryManager;

/// <summary>
/// Which entries a view shows, what is typed into its search box, and how the matches are
/// ordered.
/// </summary>
public static partial class LibraryQuery
{
    public static List<T> Apply<T>(IEnumerable<T> games, LibraryFilter filter, string search, LibrarySort sort)
        where T : ILibraryItem
    {
        // The trimmed term is matched case-insensitively against title, file name and title id; an
        // empty term matches every item, since every string contains the empty string.
        var query = search.Trim();

        var matches = games
            .Where(game => Matches(game, filter))
            .Where(game => Contains(game.Title, query)
                        || Contains(Path.GetFileName(game.FilePath), query)
                        || Contains(game.TitleId, query));

        // Last played and date added sort newest first, with the title breaking ties; any other
        // sort uses the title alone.
        var ordered = sort switch
        {
            LibrarySort.LastPlayed => matches.OrderByDescending(g => g.LastPlayed).ThenBy(g => g.Title),
            LibrarySort.DateAdded => matches.OrderByDescending(g => g.AddedAt).ThenBy(g => g.Title),
            _ => matches.OrderBy(g => g.Title),
        };

        return [.. ordered];
    }

    private static bool Contains(string text, string query)
        => text.Contains(query, StringComparison.OrdinalIgnoreCase);
}
