/*
 * Names the three system files a console needs and checks a chosen path by existence and size. The
 * kind strings are the shared keys: XemuConfig pairs them with configuration keys and stored
 * paths, and NameOf turns them into display text.
 */
using XemuManager.Core.Localization;

namespace XemuManager.Core.Xemu;

/// <summary>
/// What a console is made of, and a check of whether the paths given for it are real.
/// </summary>
public static class SystemFile
{
    public const string BootRom = "mcpx";
    public const string Bios = "bios";
    public const string HardDisk = "hdd";

    /// <summary>
    /// Any kind other than the first two gets the hard-disk name.
    /// </summary>
    public static string NameOf(string kind) => kind switch
    {
        BootRom => Loc.T("Setup.BootRom"),
        Bios => Loc.T("Setup.Bios"),
        _ => Loc.T("Setup.HardDisk"),
    };

    // Whether a path points at something that can work, not merely at something that exists.
    public static string? Check(string kind, string path)
    {
        if (!File.Exists(path))
            return Loc.T("Setup.Missing");

        long length = new FileInfo(path).Length;

        // A 300000-byte BIOS fails here and gets the Setup.WrongBios key with 300000 passed along;
        // an unknown kind passes once the file exists.
        bool wrong = kind switch
        {
            // the 512-byte boot ROM image
            BootRom => length != 512,

            // 256 KB, 512 KB or 1 MB
            Bios => length is not (256 * 1024 or 512 * 1024 or 1024 * 1024),

            // at least 1 MB
            HardDisk => length < 1024 * 1024,

            _ => false,
        };

        if (!wrong)
            return null;

        // Only the BIOS and boot ROM keys are given the length; the hard-disk key gets none.
        return kind == HardDisk ? Loc.T("Setup.WrongHardDisk")
            : Loc.T(kind == Bios ? "Setup.WrongBios" : "Setup.WrongBootRom", length);
    }
}
