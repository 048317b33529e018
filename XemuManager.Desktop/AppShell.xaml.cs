/*
 * Hosts the four tabs and registers the game detail page as a route pushed on top.
 */
namespace XemuManager.Desktop;

/// <summary>Navigation: Library, Emulator, System files, Settings.</summary>
public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        Routing.RegisterRoute(nameof(Views.GameDetailPage), typeof(Views.GameDetailPage));
    }
}
