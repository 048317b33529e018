/*
 * Builds the real application container and checks that, without Windows-only services, the view
 * models and services resolve with their registered lifetimes, and that the release repository and
 * install directory come through from the settings.
 */
using Microsoft.Extensions.Options;
using XemuManager.Core.Xemu;
using XemuManager.Desktop.ViewModels;

namespace XemuManager.Desktop.Tests;

public class MauiProgramTests
{
    [Fact]
    public void ContainerGivesWhatNeedsNoWindowsService()
    {
        var services = MauiProgram.CreateMauiApp().Services;

        Assert.NotNull(services.GetRequiredService<SetupViewModel>());
        // EmulatorViewModel is transient, so two requests give two objects, while the singleton
        // GamePlayer comes back the same.
        Assert.NotSame(services.GetRequiredService<EmulatorViewModel>(), services.GetRequiredService<EmulatorViewModel>());
        Assert.Same(services.GetRequiredService<GamePlayer>(), services.GetRequiredService<GamePlayer>());
        var release = services.GetRequiredService<IOptions<XemuOptions>>().Value.Release;
        Assert.Equal(("xemu-project", "xemu"), (release.Owner, release.Repo));
        Assert.Equal(Path.Combine(Core.AppPaths.Data, "xemu"), services.GetRequiredService<XemuInstaller>().InstallDirectory);
    }
}
