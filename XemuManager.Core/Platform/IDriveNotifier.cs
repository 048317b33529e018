/*
 * Platform hook for drive notifications; Start begins them, and no stop call exists here.
 */
namespace XemuManager.Core.Platform;

public interface IDriveNotifier
{
    void Start();
}
