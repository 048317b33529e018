/*
 * Configuration for where the emulator is installed and which GitHub repository supplies it.
 */
namespace XemuManager.Core.Xemu;

/// <summary>
/// Where the manager puts xemu, and the releases it is taken from.
/// </summary>
public class XemuOptions
{
    public const string SectionName = "Xemu";
    public string InstallDirectory { get; set; } = Path.Combine(AppPaths.Data, "xemu");
    public XemuReleaseOptions Release { get; set; } = new();
}

/// <summary>
/// The GitHub repository whose releases xemu is installed from.
/// </summary>
public class XemuReleaseOptions
{
    /// <summary>
    /// Both default to empty, and XemuInstaller passes them unchanged to the release lookup and
    /// download.
    /// </summary>
    public string Owner { get; set; } = "";
    public string Repo { get; set; } = "";
}
