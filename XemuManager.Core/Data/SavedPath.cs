/*
 * One saved path of the library: a game folder, a single game file or a system file, told apart by
 * its kind.
 */
namespace XemuManager.Core.Data;

public class SavedPath
{
    public string Path { get; set; } = "";
    public string Kind { get; set; } = "";
}
