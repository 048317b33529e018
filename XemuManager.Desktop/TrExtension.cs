/*
 * Returns the translation of Key once, when the XAML loads. Shown text does not follow later
 * language changes until the page is rebuilt.
 */
using XemuManager.Core.Localization;

namespace XemuManager.Desktop;

/// <summary>Translated text for a binding: <c>Text="{loc:Tr Key=Shell.Library}"</c>.</summary>
[ContentProperty(nameof(Key))]
[AcceptEmptyServiceProvider]
public class TrExtension : IMarkupExtension<string>
{
    public string Key { get; set; } = "";

    public string ProvideValue(IServiceProvider serviceProvider) => Loc.T(Key);

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) =>
        ProvideValue(serviceProvider);
}
