/*
 * Picks an editor template for each setting by its runtime type, testing toggle, choice and text
 * in turn.
 */
using Microsoft.Maui.Controls;
using XemuManager.Desktop.ViewModels;

namespace XemuManager.Desktop.Views;

public class SettingTemplateSelector : DataTemplateSelector
{
    public DataTemplate Toggle { get; set; } = null!;
    public DataTemplate Choice { get; set; } = null!;
    public DataTemplate Text { get; set; } = null!;
    public DataTemplate Slider { get; set; } = null!;

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        if (item is ToggleSetting) return Toggle;
        if (item is ChoiceSetting) return Choice;
        if (item is TextSetting) return Text;
        // Any other item, including null, falls through to the slider template.
        return Slider;
    }
}
