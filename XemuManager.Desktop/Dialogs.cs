/*
 * Shows a one-button alert over the current shell, with the OK label in the current language.
 */
using XemuManager.Core.Localization;

namespace XemuManager.Desktop;

/// <summary>Shows messages to the user from the UI thread.</summary>
public static class Dialogs
{
    public static Task AlertAsync(string title, string message)
    {
        return Shell.Current.DisplayAlertAsync(title, message, Loc.T("Common.Ok"));
    }
}
