namespace XemuManager.Core.Localization;

/// <summary>
/// A translation, loaded from an embedded <c>Localization/Languages/&lt;code&gt;.json</c> file.
/// Its name is the file's <c>_language</c> entry, or its code when there is none.
/// </summary>
public record Language(string Code, string Name, bool IsRightToLeft,
    IReadOnlyDictionary<string, string> Texts);
