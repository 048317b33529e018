/*
 * Drives the library screen: it turns the stored game list into cards, narrows and orders them for
 * display, and keeps them current. ScanAsync is the single path that rebuilds _all, first from the
 * cached list and then from a full refresh. The watcher, the page appearing, and the add and
 * remove commands all reach it. ShowGames derives every bound property from _all plus the current
 * filter, search text and sort, so any change to those inputs just calls it again. Saved profiles
 * lay favourite and last-played state over the cards, and covers are filled in after each scan.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using XemuManager.Core.Data;
using XemuManager.Core.Localization;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Platform;

namespace XemuManager.Desktop.ViewModels;

public partial class LibraryViewModel : ObservableObject
{
    private readonly GameLibrary _library;
    private readonly LibraryWatcher _watcher;
    private readonly GamePlayer _player;
    private readonly CoverStore _covers;
    private readonly GameProfileStore _profiles;
    private readonly UpdateCheck _updates;
    private LibraryFilter _filter;
    private readonly PathStore _folders;
    private readonly PathStore _files;

    /// <summary>
    /// Every card in the library, unfiltered; Games is only ever derived from this, in ShowGames.
    /// </summary>
    private List<GameCard> _all = new();
    /// <summary>
    /// The CurrentPaths string as of the last refresh; it starts null, so the first AppearAsync
    /// always scans.
    /// </summary>
    private string _scannedPaths;
    /// <summary>
    /// True while ScanAsync is running; together with _scanAgain it folds overlapping scan requests
    /// into one more pass instead of parallel scans.
    /// </summary>
    private bool _scanning;
    private bool _scanAgain;

    public LibraryViewModel(LibraryDatabase database, GameLibrary library,
        LibraryWatcher watcher, IDriveNotifier drives, GamePlayer player,
        CoverStore covers, GameProfileStore profiles, UpdateCheck updates)
    {
        _profiles = profiles;
        _updates = updates;
        _covers = covers;
        _player = player;
        _library = library;
        _watcher = watcher;
        _folders = PathStore.Folders(database);
        _files = PathStore.Files(database);
        // The watcher event is posted to the main thread because ScanAsync updates bound
        // properties and reads and writes _scanning, which is only guarded by running on one
        // thread.
        watcher.Changed += () =>
            MainThread.BeginInvokeOnMainThread(async () => await ScanAsync());
        drives.Start();
    }

    public async Task AppearAsync()
    {
        // Rescans only when the folders, files or language differ from the last scan; otherwise it
        // just rereads profiles, picking up favourite or play-time changes made since.
        if (CurrentPaths() != _scannedPaths)
        {
            await ScanAsync();
        }
        else
        {
            RefreshProfiles();
        }
        // Started without being awaited, so the page does not wait on it.
        _updates.RunOnceAsync();
    }

    private void ApplyProfiles(List<GameCard> cards)
    {
        var profiles = _profiles.LoadAll();
        foreach (var card in cards)
        {
            // A game with no saved profile leaves profile null, so it shows as not a favourite and
            // never played.
            profiles.TryGetValue(GameProfileStore.KeyOf(card.Game), out var profile);
            card.IsFavorite = profile?.IsFavorite ?? false;
            card.LastPlayed = profile?.LastPlayedUtc;
        }
    }

    private void RefreshProfiles()
    {
        ApplyProfiles(_all);
        ShowGames();
    }

    /// <summary>
    /// Fetches covers one at a time, only for cards still lacking one after the quick lookup in
    /// ToCards; the first failure ends the loop quietly, and later cards stay without a cover.
    /// </summary>
    private async Task LoadCoversAsync(List<GameCard> cards)
    {
        try
        {
            foreach (var card in cards)
            {
                if (card.CoverImage == null)
                {
                    card.CoverImage = await _covers.GetAsync(card.Game.TitleId);
                }
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Joins the language code with every saved folder and file path, e.g.
    /// "en|D:/Games|D:/extra.iso". A change to any of them makes the string differ, and including
    /// the language makes a language switch rebuild the localized texts.
    /// </summary>
    private string CurrentPaths() => string.Join("|",
        _folders.Load().Concat(_files.Load()).Prepend(Loc.Current.Code));

    /// <summary>
    /// Position in this list is cast straight to LibrarySort in ShowGames, so the two orders must
    /// line up.
    /// </summary>
    public List<string> SortNames =>
        [Loc.T("Library.SortTitle"), Loc.T("Library.SortPlayed"), Loc.T("Library.SortAdded")];

    /// <summary>What the user types into the library search box.</summary>
    [ObservableProperty] private string _searchText = "";

    /// <summary>The cards currently on display, already searched and sorted.</summary>
    [ObservableProperty] private List<GameCard> _games = new();

    /// <summary>How many games the library holds, for the count line.</summary>
    [ObservableProperty] private string _countText = "";

    /// <summary>The row of filter pills.</summary>
    [ObservableProperty] private List<FilterChip> _filters = new();

    /// <summary>What to show when the current filter leaves nothing to play.</summary>
    [ObservableProperty] private string _emptyText = "";

    /// <summary>How the library is sorted - an index into <see cref="SortNames"/>.</summary>
    [ObservableProperty] private int _sortIndex;

    partial void OnSearchTextChanged(string value) => ShowGames();

    partial void OnSortIndexChanged(int value) => ShowGames();

    [RelayCommand]
    private void SetFilter(FilterChip chip)
    {
        _filter = chip.Filter;
        ShowGames();
    }

    /// <summary>The game whose details the detail pane is showing, if any.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelection))]
    private GameCard _selectedGame;

    /// <summary>True while a card is selected.</summary>
    public bool HasSelection => SelectedGame != null;

    /// <summary>
    /// Moves the IsSelected flag so at most one card shows as selected; a null on either side
    /// covers the first selection and clearing it.
    /// </summary>
    partial void OnSelectedGameChanged(GameCard oldValue, GameCard newValue)
    {
        if (oldValue != null)
        {
            oldValue.IsSelected = false;
        }
        if (newValue != null)
        {
            newValue.IsSelected = true;
        }
    }

    [RelayCommand]
    private void Select(GameCard card) => SelectedGame = card;

    /// <summary>Reads the library and fills the screen.</summary>
    [RelayCommand]
    private async Task ScanAsync()
    {
        if (_scanning)
        {
            // A rescan is already running; ask it to go once more when it
            // finishes, so drives plugged in midway are still seen.
            _scanAgain = true;
            return;
        }
        _scanning = true;
        try
        {
            // The cached library shows at once; the real scan then refreshes it.
            _all = await Task.Run(() => ToCards(_library.Load()));
            ShowGames();

            // Each pass records its paths and re-points the watcher before refreshing. A watcher
            // event or drive change during the refresh then sets _scanAgain, which triggers one
            // more pass with the new paths.
            do
            {
                _scanAgain = false;
                _scannedPaths = CurrentPaths();
                _watcher.Watch(_folders.Load(), _files.Load());
                _all = await Task.Run(() => ToCards(_library.Refresh()));
                ShowGames();
            } while (_scanAgain);

            // Not awaited: the cards are already on screen, and covers appear as each one is
            // fetched.
            LoadCoversAsync(_all);
        }
        catch (Exception error)
        {
            await Dialogs.AlertAsync(Loc.T("Library.ScanFailed"), error.Message);
        }
        finally
        {
            // Cleared even after a failure; otherwise every later scan request would only set
            // _scanAgain and never run.
            _scanning = false;
        }
    }

    [RelayCommand]
    private async Task RemoveGameAsync(GameCard card)
    {
        try
        {
            // Removal is keyed by file path; the rescan then rebuilds every card rather than
            // dropping this one from _all.
            _library.Remove(card.Game.FilePath);
            await ScanAsync();
        }
        catch (Exception error)
        {
            await Dialogs.AlertAsync(Loc.T("Library.RemoveFailed"), error.Message);
        }
    }

    [RelayCommand]
    private async Task AddGamesAsync()
    {
        try
        {
            var options = new PickOptions
            {
                PickerTitle = Loc.T("Library.PickTitle"),
                FileTypes = FileTypes.Of(GameLibrary.Extensions)
            };
            // Full paths are taken from the picked files; a null result (picker dismissed) and an
            // empty pick both end here without a scan.
            var picked = (await FilePicker.Default.PickMultipleAsync(options))?.Select(file => file.FullPath).ToList();
            if (picked == null || picked.Count == 0)
            {
                return;
            }

            var added = _library.AddFiles(picked);
            await ScanAsync();

            // The count AddFiles returns is taken as the number of games accepted; picking 5 files
            // of which 3 are added reports 2 skipped out of 5.
            var skipped = picked.Count - added;
            if (skipped > 0)
            {
                await Dialogs.AlertAsync(Loc.T("Library.SkippedTitle"), Loc.T("Library.SkippedMessage", skipped, picked.Count));
            }
        }
        catch (Exception error)
        {
            await Dialogs.AlertAsync(Loc.T("Library.AddFailed"), error.Message);
        }
    }

    /// <summary>Shows the detail page for a game.</summary>
    [RelayCommand]
    private Task OpenDetailsAsync(GameCard card)
    {
        if (card == null)
        {
            return Task.CompletedTask;
        }
        // Navigates using the page's class name as the route and hands the card over as the "game"
        // parameter.
        return Shell.Current.GoToAsync(
            $"{nameof(Views.GameDetailPage)}",
            new Dictionary<string, object> { ["game"] = card });
    }

    [RelayCommand]
    private async Task PlayAsync(GameCard card)
    {
        if (card == null)
        {
            return;
        }
        await _player.PlayAsync(card.Game);
        // Rereads profiles after play, so the updated profile data shows without a full rescan.
        RefreshProfiles();
    }

    /// <summary>Makes cards of games, with their saved details laid over them.</summary>
    private List<GameCard> ToCards(IEnumerable<LibraryGame> games)
    {
        // Runs inside Task.Run from ScanAsync, so only the synchronous cover lookup happens here;
        // slower fetches wait for LoadCoversAsync.
        var cards = games.Select(game =>
        {
            // Already on disk, so this is quick and the page is not left blank.
            var card = GameCard.From(game);
            card.CoverImage = _covers.Find(card.Game.TitleId);
            return card;
        }).ToList();
        ApplyProfiles(cards);
        return cards;
    }

    /// <summary>
    /// Fills the grid from the full library: the filter and search box narrow it,
    /// then the sort decides the order.
    /// </summary>
    private void ShowGames()
    {
        // Captured before Games is replaced, because the selection is matched again by file path,
        // which stays stable when _all is rebuilt with new card objects.
        var selectedPath = SelectedGame?.Game.FilePath;
        // SortIndex is clamped because a picker with nothing chosen reports -1; that case falls
        // back to the first sort.
        Games = LibraryQuery.Apply(_all, _filter, SearchText, (LibrarySort)Math.Max(SortIndex, 0));

        CountText = _all.Count == 1
            ? Loc.T("Library.OneGame")
            : Loc.T("Library.ManyGames", _all.Count);
        // The chips are rebuilt on every call, so the All count and the active chip always match
        // _all and _filter.
        Filters =
        [
            Chip(LibraryFilter.All, Loc.T("Library.FilterAll", _all.Count)),
            Chip(LibraryFilter.Favorites, Loc.T("Library.FilterFavorites")),
            Chip(LibraryFilter.RecentlyPlayed, Loc.T("Library.FilterRecent")),
            Chip(LibraryFilter.NeedsAttention, Loc.T("Library.FilterAttention"))
        ];
        EmptyText = EmptyMessage();

        // Keep the selection when it is still shown, otherwise fall back to
        // the first card that can be played.
        SelectedGame = Games.FirstOrDefault(card => card.Game.FilePath == selectedPath)
                       ?? Games.FirstOrDefault(card => !card.IsMissing);
    }

    /// <summary>
    /// The third argument marks the chip for the filter currently in force.
    /// </summary>
    private FilterChip Chip(LibraryFilter filter, string text) =>
        new(filter, text, filter == _filter);

    /// <summary>What the grid says when there is nothing to show.</summary>
    private string EmptyMessage()
    {
        // Checks run from the broadest cause down: an empty library wins over a search miss, and a
        // search miss wins over an empty filter. A search of only spaces counts as no search.
        if (_all.Count == 0)
        {
            return Loc.T("Library.Empty");
        }
        if (SearchText.Trim().Length > 0)
        {
            return Loc.T("Library.NoMatch");
        }
        // All, and any filter not named here, gets the generic message.
        return _filter switch
        {
            LibraryFilter.Favorites => Loc.T("Library.NoFavorites"),
            LibraryFilter.RecentlyPlayed => Loc.T("Library.NoRecent"),
            LibraryFilter.NeedsAttention => Loc.T("Library.AllFine"),
            _ => Loc.T("Library.NoGames")
        };
    }
}
