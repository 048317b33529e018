namespace XemuManager.Desktop;

/// <summary>File type filters for the picking dialogs.</summary>
public static class FileTypes
{
    /// <summary>A filter with the given extensions on Windows and any data file on Mac.</summary>
    public static FilePickerFileType Of(params string[] extensions) =>
        new(new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            [DevicePlatform.WinUI] = extensions,
            [DevicePlatform.MacCatalyst] = ["public.data"],
        });
}
