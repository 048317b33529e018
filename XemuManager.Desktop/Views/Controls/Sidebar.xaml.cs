/*
 * The column of tabs on the left of every page. Active names the page's own tab (Library, Emulator,
 * Setup or Settings), which is filled and bold; a tab goes to its page's route.
 */
namespace XemuManager.Desktop.Views.Controls;

public partial class Sidebar : ContentView
{
    public static readonly BindableProperty ActiveProperty = BindableProperty.Create(
        nameof(Active), typeof(string), typeof(Sidebar), "",
        propertyChanged: (sidebar, _, _) => ((Sidebar)sidebar).MarkActive());

    public Sidebar()
    {
        InitializeComponent();
    }

    public string Active
    {
        get => (string)GetValue(ActiveProperty);
        set => SetValue(ActiveProperty, value);
    }

    private void MarkActive()
    {
        foreach (var tab in new[] { Library, Emulator, Setup, Settings })
        {
            bool active = tab.ClassId == Active + "Page";
            tab.FontAttributes = active ? FontAttributes.Bold : FontAttributes.None;
            if (active)
                tab.SetDynamicResource(Button.BackgroundColorProperty, "XSelected");
            else
                tab.BackgroundColor = Colors.Transparent;
        }
    }

    private async void OnTabClicked(object? sender, EventArgs e) =>
        await Shell.Current.GoToAsync("//" + ((Button)sender!).ClassId);
}
