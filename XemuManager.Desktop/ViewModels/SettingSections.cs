/*
 * Lays out a game's settings as seven titled sections of rows, each row bound to one property of
 * the given GameSettings by a getter and a setter closure, so rows read and write that object
 * directly and saving is left to whoever holds it. Choice rows pair the label shown with the
 * string stored, and integer settings travel as strings through ToString and int.Parse. Rows are
 * found by position, so reordering sections or rows changes what index-based code reaches, such as
 * the renderer as the first row of the first section.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using XemuManager.Core;
using XemuManager.Core.Localization;
using XemuManager.Core.Xemu;

namespace XemuManager.Desktop.ViewModels;

/// <summary>A titled group of setting rows, rendered as one block with a header.</summary>
public record SettingSection(string Title, List<SettingItem> Items);

/// <summary>Builds the settings panel as titled groups; ExtraArguments is under Advanced.</summary>
public static class SettingSections
{
    /// <summary>
    /// Each call makes new rows over s and resolves every label through Loc.T at that moment, so
    /// rows built before a language change keep the old text. The closures capture s, so an edit
    /// lands in that very object: choosing 2x runs s.SurfaceScale = int.Parse("2"), and the getter
    /// reads 2.ToString(), which is "2", to find the row again. A stored value that matches no
    /// option leaves a choice row at its first entry without writing anything.
    /// </summary>
    public static List<SettingSection> Build(GameSettings s) =>
    [
        new(Loc.T("Game.Graphics"),
        [
            new ChoiceSetting(Loc.T("Game.Renderer"), Loc.T("Game.RendererHint"),
                new[] { ("OpenGL", "OPENGL"), ("Vulkan", "VULKAN") }, () => s.Renderer, v => s.Renderer = v),
            new ChoiceSetting(Loc.T("Game.Scale"), Loc.T("Game.ScaleHint"),
                [("1x", "1"), ("2x", "2"), ("3x", "3"), ("4x", "4")],
                () => s.SurfaceScale.ToString(), v => s.SurfaceScale = int.Parse(v)),
            new ChoiceSetting(Loc.T("Game.Filtering"), Loc.T("Game.FilteringHint"),
                [(Loc.T("Game.Linear"), "linear"), (Loc.T("Game.Nearest"), "nearest")],
                () => s.Filtering, v => s.Filtering = v),
            new ChoiceSetting(Loc.T("Game.Aspect"), Loc.T("Game.AspectHint"),
                [(Loc.T("Game.Auto"), "auto"), (Loc.T("Game.Native"), "native"), ("4:3", "4x3"), ("16:9", "16x9")],
                () => s.AspectRatio, v => s.AspectRatio = v),
            new ChoiceSetting(Loc.T("Game.Fit"), Loc.T("Game.FitHint"),
                [(Loc.T("Game.ScaleFit"), "scale"), (Loc.T("Game.Stretch"), "stretch"), (Loc.T("Game.Center"), "center")],
                () => s.Fit, v => s.Fit = v),
            new ToggleSetting(Loc.T("Game.Vsync"), Loc.T("Game.VsyncHint"), () => s.Vsync, v => s.Vsync = v),
        ]),
        new(Loc.T("Game.Window"),
        [
            new ChoiceSetting(Loc.T("Game.StartupSize"), Loc.T("Game.StartupSizeHint"),
                [(Loc.T("Game.LastUsed"), "last_used"), .. Same("640x480", "720x480", "1280x720", "1280x800", "1280x960",
                                                "1920x1080", "2560x1440", "2560x1600", "2560x1920", "3840x2160")],
                () => s.StartupSize, v => s.StartupSize = v),
            new ToggleSetting(Loc.T("Game.Fullscreen"), Loc.T("Game.FullscreenHint"), () => s.Fullscreen, v => s.Fullscreen = v),
            new ToggleSetting(Loc.T("Game.Exclusive"), Loc.T("Game.ExclusiveHint"),
                () => s.ExclusiveFullscreen, v => s.ExclusiveFullscreen = v),
            new ToggleSetting(Loc.T("Game.Menubar"), Loc.T("Game.MenubarHint"),
                () => s.ShowMenubar, v => s.ShowMenubar = v),
            new ToggleSetting(Loc.T("Game.Notifications"), Loc.T("Game.NotificationsHint"), () => s.ShowNotifications, v => s.ShowNotifications = v),
            new ToggleSetting(Loc.T("Game.HideCursor"), Loc.T("Game.HideCursorHint"),
                () => s.HideCursor, v => s.HideCursor = v),
        ]),
        new(Loc.T("Game.Audio"),
        [
            new SliderSetting(Loc.T("Game.Volume"), Loc.T("Game.VolumeHint"), () => s.VolumeLimit, v => s.VolumeLimit = v),
            new ToggleSetting(Loc.T("Game.Dsp"), Loc.T("Game.DspHint"), () => s.UseDsp, v => s.UseDsp = v),
            new ToggleSetting(Loc.T("Game.DspJit"), Loc.T("Game.DspJitHint"), () => s.UseDspJit, v => s.UseDspJit = v),
            new ToggleSetting(Loc.T("Game.Hrtf"), Loc.T("Game.HrtfHint"), () => s.Hrtf, v => s.Hrtf = v),
            new ChoiceSetting(Loc.T("Game.Voice"), Loc.T("Game.VoiceHint"),
                [(Loc.T("Game.Auto"), "0"), .. Same("1", "2", "4", "8")],
                () => s.VoiceWorkers.ToString(), v => s.VoiceWorkers = int.Parse(v)),
        ]),
        new(Loc.T("Game.System"),
        [
            new ChoiceSetting(Loc.T("Game.Memory"), Loc.T("Game.MemoryHint"),
                [("64 MB", "64"), ("128 MB", "128")], () => s.MemoryLimit, v => s.MemoryLimit = v),
            new ChoiceSetting(Loc.T("Game.AvPack"), Loc.T("Game.AvPackHint"),
                [("HDTV", "hdtv"), ("SCART", "scart"), ("VGA", "vga"), ("RF", "rfu"),
                 ("S-Video", "svideo"), ("Composite", "composite"), (Loc.T("Game.None"), "none")],
                () => s.AvPack, v => s.AvPack = v),
            new ToggleSetting(Loc.T("Game.SkipBoot"), Loc.T("Game.SkipBootHint"), () => s.SkipBootAnimation, v => s.SkipBootAnimation = v),
            new ToggleSetting(Loc.T("Game.Fpu"), Loc.T("Game.FpuHint"), () => s.HardFpu, v => s.HardFpu = v),
            new ToggleSetting(Loc.T("Game.Shaders"), Loc.T("Game.ShadersHint"), () => s.CacheShaders, v => s.CacheShaders = v),
        ]),
        new(Loc.T("Game.Controllers"),
        [
            Port(Loc.T("Game.Port1"), () => s.Port1, v => s.Port1 = v),
            Port(Loc.T("Game.Port2"), () => s.Port2, v => s.Port2 = v),
            Port(Loc.T("Game.Port3"), () => s.Port3, v => s.Port3 = v),
            Port(Loc.T("Game.Port4"), () => s.Port4, v => s.Port4 = v),
            new ToggleSetting(Loc.T("Game.AutoBind"), Loc.T("Game.AutoBindHint"), () => s.AutoBind, v => s.AutoBind = v),
            new ToggleSetting(Loc.T("Game.Vibration"), Loc.T("Game.VibrationHint"), () => s.Vibration, v => s.Vibration = v),
            new ToggleSetting(Loc.T("Game.Background"), Loc.T("Game.BackgroundHint"), () => s.BackgroundInput, v => s.BackgroundInput = v),
        ]),
        new(Loc.T("Game.Network"),
        [
            new ToggleSetting(Loc.T("Game.NetEnabled"), Loc.T("Game.NetEnabledHint"), () => s.NetworkEnabled, v => s.NetworkEnabled = v),
            new ChoiceSetting(Loc.T("Game.Backend"), Loc.T("Game.BackendHint"),
                [("NAT", "nat"), ("UDP tunnel", "udp"), ("pcap", "pcap")],
                () => s.NetworkBackend, v => s.NetworkBackend = v),
            new TextSetting(Loc.T("Game.UdpBind"), Loc.T("Game.UdpBindHint"), "0.0.0.0:9368",
                () => s.UdpBindAddress, v => s.UdpBindAddress = v),
            new TextSetting(Loc.T("Game.UdpRemote"), Loc.T("Game.UdpRemoteHint"), "1.2.3.4:9368",
                () => s.UdpRemoteAddress, v => s.UdpRemoteAddress = v),
            new TextSetting(Loc.T("Game.Interface"), Loc.T("Game.InterfaceHint"), Loc.T("Game.AdapterName"),
                () => s.NetworkInterface, v => s.NetworkInterface = v),
        ]),
        new(Loc.T("Game.Advanced"),
        [
            new TextSetting(Loc.T("Game.Arguments"), Loc.T("Game.ArgumentsHint"), "-machine xbox,short-animation=on",
                () => s.ExtraArguments, v => s.ExtraArguments = v),
            new ToggleSetting(Loc.T("Game.Snapshots"), Loc.T("Game.SnapshotsHint"), () => s.OnlyThisGamesSnapshots, v => s.OnlyThisGamesSnapshots = v),
        ]),
    ];

    /// <summary>
    /// A controller port choice with three options: the first stores null, with the null-forgiving
    /// operator only silencing the nullable warning, the second stores keyboard and the third the
    /// empty string. Null and the empty string are therefore two different stored values, and
    /// whatever reads a port must tell them apart. All four ports share this list and the same
    /// hint; only the title and the bound property differ.
    /// </summary>
    private static ChoiceSetting Port(string title, Func<string> get, Action<string> set) => new(
        title, Loc.T("Game.PortHint"),
        [(Loc.T("Game.SameAsXemu"), null!), (Loc.T("Game.Keyboard"), "keyboard"), (Loc.T("Game.Nothing"), "")],
        get, set);

    /// <summary>
    /// Turns each value into a pair whose label is the value itself, for options that need no
    /// translation: Same("1", "2") gives [("1", "1"), ("2", "2")]. Build spreads the result after a
    /// translated first option, such as Last used or Auto.
    /// </summary>
    private static (string Name, string Value)[] Same(params string[] values) =>
        values.Select(v => (v, v)).ToArray();
}
