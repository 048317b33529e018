/*
 * Resolves a cover image path for a title ID, preferring a file the user picked, then an image
 * already downloaded, then a fresh download. Everything lives in one folder, and a filename
 * pattern tells the kinds apart: downloads are titleId.jpg and custom picks are
 * titleId.custom-ticks plus the picked file's extension. GetAsync builds the download address with
 * UrlFor. A 404 is remembered in a static set shared by every instance, so that title is not
 * requested again.
 */
using System.Collections.Concurrent;
using System.Net;

namespace XemuManager.Core.LibraryManager;

/// <summary>
/// One cover image per title, cached in <c>Data/covers</c> under the title ID.
///
/// Downloaded from the xemu-project/xdb repository on demand and once: a title that
/// isn't there is remembered for the rest of the session so it doesn't cost a request
/// every time it's asked for.
/// </summary>
public class CoverStore(HttpClient http)
{
    public string? Find(string titleId)
    {
        // A custom image always beats the downloaded one, so both can sit in the folder together,
        // and removing the custom image brings the download back.
        string? custom = FindCustom(titleId);
        if (custom is not null) return custom;
        string path = Path.Combine(_directory, titleId + ".jpg");
        return File.Exists(path) ? path : null;
    }

    /// <summary>
    /// A file the player picked — stored under the same naming scheme as the
    /// downloaded images, so anything that shows a cover needs no knowledge of
    /// where it came from. Downloads leave the title ID as the whole filename; a
    /// custom image keeps the id up front (so the title stays identifiable if the
    /// file is recovered from the folder) followed by <c>.custom-</c> and a
    /// timestamp, which a download never generates.
    /// </summary>
    public void SetCustom(string titleId, string imagePath)
    {
        // Clearing first leaves just the new custom file for this title, and the tick count gives
        // a fresh name, since File.Copy here does not overwrite.
        RemoveCustom(titleId);
        Directory.CreateDirectory(_directory);
        var name = $"{titleId}.custom-{DateTime.UtcNow.Ticks}{Path.GetExtension(imagePath)}";
        File.Copy(imagePath, Path.Combine(_directory, name));
    }

    /// <summary>
    /// Back to the downloaded image, if there is one.
    /// </summary>
    public void RemoveCustom(string titleId)
    {
        // The search runs again until it finds nothing, so every custom file for the title is
        // deleted, not just the first.
        while (FindCustom(titleId) is { } custom)
            File.Delete(custom);
    }

    public bool HasCustom(string titleId) => FindCustom(titleId) is not null;

    private string? FindCustom(string titleId) =>
        Directory.Exists(_directory) ? Directory.EnumerateFiles(_directory, titleId + ".custom-*").FirstOrDefault() : null;

    /// <summary>
    /// The cached image for <paramref name="titleId"/>, or null — also when xdb
    /// has no image for this title or the download fails.
    /// </summary>
    public async Task<string?> GetAsync(string titleId, CancellationToken cancellationToken = default)
    {
        if (Find(titleId) is { } cached) return cached;
        // A remembered 404, or an ID that produces no URL, returns here without a request.
        if (NotAvailable.ContainsKey(titleId) || UrlFor(titleId) is not { } url) return null;

        try
        {
            using var response = await http.GetAsync(url, cancellationToken);
            // Only a 404 is remembered; any other failing status returns null and is tried again
            // on the next call.
            if (response.StatusCode == HttpStatusCode.NotFound)
                NotAvailable[titleId] = true;
            if (!response.IsSuccessStatusCode) return null;

            var bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken);
            Directory.CreateDirectory(_directory);
            var path = Path.Combine(_directory, titleId + ".jpg");
            // The bytes go to a .part file that is then moved into place, so Find never returns a
            // half-written .jpg.
            var partial = path + ".part";
            await File.WriteAllBytesAsync(partial, bytes, cancellationToken);
            File.Move(partial, path, overwrite: true);
            return path;
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or UnauthorizedAccessException or TaskCanceledException) { return null; }
    }

    /// <summary>
    /// xdb keys the art by title ID: a folder for the two-character publisher code and one
    /// for the number — <c>58410006</c> → <c>XA/006/cover_front_thumbnail.jpg</c>. Not every
    /// combination exists; the caller's request just comes back as a 404.
    /// </summary>
    public static string? UrlFor(string titleId)
    {
        // Text that is not a hex number fitting in 32 bits gets no URL.
        if (!uint.TryParse(titleId, System.Globalization.NumberStyles.HexNumber, null, out var value)) return null;
        var first = (char)(value >> 24);
        var second = (char)((value >> 16) & 0xFF);
        if (!char.IsAsciiLetterOrDigit(first) || !char.IsAsciiLetterOrDigit(second)) return null;
        // The low 16 bits are written in decimal and padded to three digits: 0x0123 gives 291, and
        // 0x1000 gives 4096.
        return $"{Source}/{first}{second}/{(value & 0xFFFF):D3}/cover_front_thumbnail.jpg";
    }

    private const string Source = "https://raw.githubusercontent.com/xemu-project/xdb/main/titles";

    /// <summary>
    /// Because this is static, the titles found to have no art are shared by every CoverStore and
    /// kept until the process exits.
    /// </summary>
    private static readonly ConcurrentDictionary<string, bool> NotAvailable = new();

    private readonly string _directory = Path.Combine(AppPaths.Data, "covers");
}
