/*
 * Platform hook that opens a folder given by its path, without blocking the caller.
 */
namespace XemuManager.Core.Platform;

public interface IFolderOpener
{
    Task OpenAsync(string folder);
}
