/*
 * Builds the settings page, makes the injected view model its binding source, and has that view
 * model reload each time the page appears.
 */
namespace XemuManager.Desktop.Views
{
    public partial class SettingsPage : global::Microsoft.Maui.Controls.ContentPage
    {
        private readonly global::XemuManager.Desktop.ViewModels.SettingsViewModel _viewModel;

        public SettingsPage(XemuManager.Desktop.ViewModels.SettingsViewModel viewModel)
        {
            this.InitializeComponent();
            // The field holds the same instance the XAML binds to, so Load in OnAppearing
            // refreshes what the page displays.
            this.BindingContext = (_viewModel = viewModel);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.Load();
        }
    }
}
