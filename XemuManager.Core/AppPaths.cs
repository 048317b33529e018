/*
 * Fixes the application's data folder as XemuManager inside the user's local application data
 * folder.
 */
namespace XemuManager.Core;

/// <summary>
/// Where the application keeps its own data.
/// </summary>
public static class AppPaths
{
    public static string Data { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "XemuManager");
}
