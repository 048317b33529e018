/*
 * Platform hook that lets the user choose a folder; the result may be null, so callers must check
 * it.
 */
namespace XemuManager.Core.Platform;

public interface IFolderPicker
{
    Task<string?> PickAsync();
}
