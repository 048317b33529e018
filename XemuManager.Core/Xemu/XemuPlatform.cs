/*
 * What the emulator is called on this computer: the executable the launcher starts and the
 * pattern that picks this platform's file out of a release.
 */
using System.Runtime.InteropServices;

namespace XemuManager.Core.Xemu;

public record XemuPlatform(string Executable, string AssetPattern)
{
    public static XemuPlatform Current { get; } = (OperatingSystem.IsWindows(), RuntimeInformation.OSArchitecture) switch
    {
        (true, Architecture.X64) => new("xemu.exe", @"^xemu-win-x86_64-release\.zip$"),
        (true, Architecture.Arm64) => new("xemu.exe", @"^xemu-win-aarch64-release\.zip$"),
        (false, Architecture.X64) when OperatingSystem.IsLinux() => new("xemu", @"^xemu-.+-x86_64\.AppImage$"),
        (false, Architecture.Arm64) when OperatingSystem.IsLinux() => new("xemu", @"^xemu-.+-aarch64\.AppImage$"),
        _ => throw new PlatformNotSupportedException("xemu has no release for this platform."),
    };
}
