/*
 * Starts the app on Windows: the constructor loads the resources declared in App.xaml, and
 * CreateMauiApp returns the app MauiProgram configures, which MAUI then runs inside this WinUI
 * host.
 */
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Platform;
using WinRT;

using WinUIApplication = Microsoft.UI.Xaml.Application;

namespace XemuManager.Desktop.WinUI;

/// <summary>
/// The WinUI application host. MAUI's <see cref="MauiWinUIApplication"/> owns
/// the pages themselves, this class only defines the <see cref="App"/>
/// resources and how it starts.
/// </summary>
public partial class App : MauiWinUIApplication, IXamlMetadataProvider
{
    /// <summary>Loads the resources from App.xaml.</summary>
    public App() => InitializeComponent();

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
