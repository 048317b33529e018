/*
 * Loads every embedded translation once, when the class is first used, and serves texts by key.
 * Languages is built first and English is picked from it; Use replaces Current, and T looks a key
 * up in Current, then in English, then falls back to the key itself.
 */
using System.Reflection;
using System.Text.Json;

namespace XemuManager.Core.Localization;

public static class Loc
{
    public static IReadOnlyList<Language> Languages { get; } = Load();

    private const string Default = "en";

    /// <summary>
    /// Static initializers run in the order they are written, so this must stay below Languages;
    /// First throws if no embedded file carries the default code.
    /// </summary>
    private static readonly Language English =
        Languages.First(l => l.Code == Default);

    /// <summary>
    /// Starts as <see cref="English"/>, which is also where <see cref="T(string)"/> looks
    /// for a key the current language doesn't have.
    /// </summary>
    public static Language Current { get; private set; } = English;

    /// <summary>
    /// An exact code match wins; otherwise both codes are cut at the first hyphen, so asking for
    /// pt-BR when only pt exists, or pt when only pt-BR exists, both land on that file, and ties go
    /// to the earliest in Languages.
    /// </summary>
    public static void Use(string code) =>
        Current = Languages.FirstOrDefault(l => l.Code.Equals(code, StringComparison.OrdinalIgnoreCase))
            // Regional dialects (pt-BR, zh-TW, …) fall back to their primary language.
            ?? Languages.FirstOrDefault(l => Primary(l.Code).Equals(Primary(code), StringComparison.OrdinalIgnoreCase))
            ?? English;

    private static string Primary(string code) => code.Split('-')[0];

    /// <summary>
    /// Untranslated if <paramref name="key"/> is missing here and in English — the key
    /// is returned then so a gap on the screen is named rather than blank. A right-to-left
    /// language gets a leading right-to-left mark.
    /// </summary>
    public static string T(string key)
    {
        var text = Current.Texts.GetValueOrDefault(key)
            ?? English.Texts.GetValueOrDefault(key)
            ?? key;
        return Current.IsRightToLeft ? "\u200F" + text : text;
    }

    /// <summary>
    /// The key's text, including any right-to-left mark, is the format string; a placeholder
    /// numbered past the end of values makes string.Format throw FormatException.
    /// </summary>
    public static string T(string key, params object[] values) => string.Format(T(key), values);

    /// <summary>
    /// One language per embedded file, English first and the rest ordered by name.
    /// </summary>
    private static List<Language> Load()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var languages = new List<Language>();
        foreach (var name in assembly.GetManifestResourceNames().Where(n => n.Contains(".Localization.Languages.")))
        {
            // For a resource ending in .Localization.Languages.pt-BR.json, the slice after the
            // marker is pt-BR.json and dropping the extension gives the code pt-BR.
            var code = Path.GetFileNameWithoutExtension(
                name[(name.IndexOf(".Localization.Languages.", StringComparison.Ordinal) + ".Localization.Languages.".Length)..]);
            using var stream = assembly.GetManifestResourceStream(name)!;
            var texts = JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
            // Texts keeps the whole dictionary, _language and _rightToLeft included; only the
            // exact string true makes a language right-to-left.
            languages.Add(new Language(
                code,
                texts.GetValueOrDefault("_language") ?? code,
                texts.GetValueOrDefault("_rightToLeft") == "true",
                texts));
        }
        // Sorting on Code != Default puts false, the default language, ahead of every other one.
        return languages
            .OrderBy(l => l.Code != Default).ThenBy(l => l.Name)
            .ToList();
    }
}
