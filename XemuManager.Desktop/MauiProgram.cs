/*
 * Builds the application: MAUI with App, the settings shipped in appsettings.json, and in the
 * container the Core's services, the platform services, the view models and the pages, so that
 * Shell creates every page through it. What holds state or a watcher lives as long as the program;
 * pages and the other view models are made anew, so a new shell shows them in the new language.
 */
using Microsoft.Extensions.Configuration;
using XemuManager.Core.DownloadManager.Downloader;
using XemuManager.Core.DownloadManager.FileDownloader;
using XemuManager.Core.DownloadManager.ReleaseManager;
using XemuManager.Core.LibraryManager;
using XemuManager.Core.Platform;
using XemuManager.Core.Xemu;
using XemuManager.Desktop.ViewModels;
using XemuManager.Desktop.Views;

namespace XemuManager.Desktop;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        builder.Configuration.AddJsonStream(typeof(MauiProgram).Assembly.GetManifestResourceStream("appsettings.json")!);
        builder.Services.Configure<XemuOptions>(builder.Configuration.GetSection(XemuOptions.SectionName));

        // One client for the covers and the releases; GitHub's API refuses requests without a
        // User-Agent.
        var http = new HttpClient { BaseAddress = new Uri("https://api.github.com/") };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("XemuManager");
        builder.Services.AddSingleton(http);

        builder.Services.AddSingleton<LibraryDatabase>();
        builder.Services.AddSingleton<GameLibrary>();
        builder.Services.AddSingleton<GameProfileStore>();
        builder.Services.AddSingleton<CoverStore>();
        builder.Services.AddSingleton<LibraryWatcher>();
        builder.Services.AddSingleton<IGitHubReleaseManager, GitHubReleaseManager>();
        builder.Services.AddSingleton<IFileDownloader, HttpFileDownloader>();
        builder.Services.AddSingleton<IDownloader, ReleaseDownloader>();
        builder.Services.AddSingleton<XemuInstaller>();
        builder.Services.AddSingleton<XemuConfig>();
        builder.Services.AddSingleton<XemuLauncher>();
        builder.Services.AddSingleton<GameRunner>();
        builder.Services.AddSingleton<GamePlayer>();
        builder.Services.AddSingleton<UpdateCheck>();

#if WINDOWS
        builder.Services.AddSingleton<IDriveNotifier, WinUI.WindowsDriveNotifier>();
        builder.Services.AddSingleton<IFolderOpener, WinUI.WindowsFolderOpener>();
        builder.Services.AddSingleton<IFolderPicker, WinUI.WindowsFolderPicker>();
#endif

        builder.Services.AddSingleton<LibraryViewModel>();
        builder.Services.AddTransient<GameDetailViewModel>();
        builder.Services.AddTransient<EmulatorViewModel>();
        builder.Services.AddTransient<SetupViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();

        builder.Services.AddTransient<LibraryPage>();
        builder.Services.AddTransient<GameDetailPage>();
        builder.Services.AddTransient<EmulatorPage>();
        builder.Services.AddTransient<SetupPage>();
        builder.Services.AddTransient<SettingsPage>();

        return builder.Build();
    }
}
