/*
 * Builds the application. It loads the XAML resources, applies the saved language and colour
 * choice, and opens one shell window that cannot shrink below 1100 by 650.
 */
using XemuManager.Core.Localization;

namespace XemuManager.Desktop;

/// <summary>The application: loads the stylesheet and shows the shell.</summary>
public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        AppLanguage.LoadSaved();
        Theme.Apply(this, Theme.Saved);
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new AppShell())
        {
            MinimumWidth = 1100,
            MinimumHeight = 650,
        };
    }
}
