/*
 * One game of the library as a row of the Games table: what its image holds, and the size and
 * timestamp of the file it was read from.
 */
using XemuManager.Core.LibraryManager;

namespace XemuManager.Core.Data;

public class GameEntry
{
    public string FilePath { get; set; } = "";
    public string Title { get; set; } = "";
    public string TitleId { get; set; } = "";
    public ImageType ImageType { get; set; }
    public GameRegion Region { get; set; }
    public uint Version { get; set; }
    public int DiscNumber { get; set; }
    public long FileSize { get; set; }
    public long ModifiedAt { get; set; }
    public bool IsMissing { get; set; }
    public long AddedAt { get; set; }
}
