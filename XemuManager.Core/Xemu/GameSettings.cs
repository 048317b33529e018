/*
 * Describes every setting a launch can carry and where each lives in the emulator's TOML file.
 * XemuConfig finds the mapped properties by reflection through TomlKeyAttribute. It reads them
 * from the global file, keeping a property's default where the key is absent, and writes them into
 * a per-game file. A property without the attribute, like ExtraArguments, never touches TOML and
 * reaches the launch only through CommandLine.Split.
 */
namespace XemuManager.Core.Xemu;

/// <summary>
/// Marks the property that a TOML setting lands in.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class TomlKeyAttribute(string key) : Attribute
{
    /// <summary>
    /// A dotted path: every segment but the last is a nested table, so display.window.vsync lives
    /// in table display, then window, under key vsync.
    /// </summary>
    public string Key { get; } = key;
}

/// <summary>
/// The settings a game is launched with. Each property with a <see cref="TomlKeyAttribute"/>
/// is read from and written to xemu's TOML file at that key.
/// </summary>
public class GameSettings
{
    /// <summary>
    /// Defaults here apply only where the global file has no line for the key, or when a game's own
    /// settings are built without reading it.
    /// </summary>
    [TomlKey("display.window.fullscreen_on_startup")]
    public bool Fullscreen { get; set; }

    [TomlKey("display.window.fullscreen_exclusive")]
    public bool ExclusiveFullscreen { get; set; }

    /// <summary>
    /// String settings are written as plain TOML strings exactly as held; nothing checks them
    /// against the values the emulator accepts.
    /// </summary>
    [TomlKey("display.renderer")]
    public string Renderer { get; set; } = "OPENGL";

    // The resolution scale.
    [TomlKey("display.quality.surface_scale")]
    public int SurfaceScale { get; set; } = 1;

    [TomlKey("display.filtering")]
    public string Filtering { get; set; } = "linear";

    [TomlKey("display.ui.aspect_ratio")]
    public string AspectRatio { get; set; } = "auto";

    [TomlKey("display.ui.fit")]
    public string Fit { get; set; } = "scale";

    [TomlKey("display.window.vsync")]
    public bool Vsync { get; set; } = true;

    // The window size launched into, as WIDTHxHEIGHT.
    [TomlKey("display.window.startup_size")]
    public string StartupSize { get; set; } = "1280x960";

    [TomlKey("display.ui.show_menubar")]
    public bool ShowMenubar { get; set; } = true;

    [TomlKey("display.ui.show_notifications")]
    public bool ShowNotifications { get; set; } = true;

    [TomlKey("display.ui.hide_cursor")]
    public bool HideCursor { get; set; } = true;

    /// <summary>
    /// A TOML integer read here converts to a double through Convert.ChangeType.
    /// </summary>
    [TomlKey("audio.volume_limit")]
    public double VolumeLimit { get; set; } = 1.0;

    [TomlKey("audio.use_dsp")]
    public bool UseDsp { get; set; }

    [TomlKey("audio.use_dsp_jit")]
    public bool UseDspJit { get; set; }

    [TomlKey("audio.hrtf")]
    public bool Hrtf { get; set; } = true;

    [TomlKey("audio.vp.num_workers")]
    public int VoiceWorkers { get; set; }

    /// <summary>
    /// Held as a string, so a TOML integer read from the file becomes its digits as text, and it is
    /// written back as a string.
    /// </summary>
    [TomlKey("sys.mem_limit")]
    public string MemoryLimit { get; set; } = "64";

    [TomlKey("sys.avpack")]
    public string AvPack { get; set; } = "hdtv";

    [TomlKey("general.skip_boot_anim")]
    public bool SkipBootAnimation { get; set; }

    [TomlKey("general.snapshots.filter_current_game")]
    public bool OnlyThisGamesSnapshots { get; set; }

    [TomlKey("perf.hard_fpu")]
    public bool HardFpu { get; set; } = true;

    [TomlKey("perf.cache_shaders")]
    public bool CacheShaders { get; set; } = true;

    [TomlKey("input.auto_bind")]
    public bool AutoBind { get; set; } = true;

    [TomlKey("input.allow_vibration")]
    public bool Vibration { get; set; } = true;

    [TomlKey("input.background_input_capture")]
    public bool BackgroundInput { get; set; }

    /// <summary>
    /// Only these port bindings can be null; Prepare skips a null value, so the global binding
    /// stays in the game's file.
    /// </summary>
    [TomlKey("input.bindings.port1")]
    public string? Port1 { get; set; }

    [TomlKey("input.bindings.port2")]
    public string? Port2 { get; set; }

    [TomlKey("input.bindings.port3")]
    public string? Port3 { get; set; }

    [TomlKey("input.bindings.port4")]
    public string? Port4 { get; set; }

    [TomlKey("net.enable")]
    public bool NetworkEnabled { get; set; }

    [TomlKey("net.backend")]
    public string NetworkBackend { get; set; } = "nat";

    [TomlKey("net.udp.bind_addr")]
    public string UdpBindAddress { get; set; } = "0.0.0.0:9368";

    [TomlKey("net.udp.remote_addr")]
    public string UdpRemoteAddress { get; set; } = "1.2.3.4:9368";

    /// <summary>
    /// An empty string is not null, so it is still written and replaces whatever the global file
    /// held.
    /// </summary>
    [TomlKey("net.pcap.netif")]
    public string NetworkInterface { get; set; } = "";

    // Extra command-line arguments; not a TOML setting, only passed at launch.
    public string ExtraArguments { get; set; } = "";
}
