/*
 * Filter and sort choices for library listings; All and Title come first, so they are the
 * defaults.
 */
namespace XemuManager.Core.LibraryManager;

public enum LibraryFilter { All, Favorites, RecentlyPlayed, NeedsAttention }
public enum LibrarySort   { Title, LastPlayed, DateAdded }
