/*
 * Builds the settings page, makes the injected view model its binding source, and has that view
 * model reload each time the page appears.
 */
using XemuManager.Desktop.ViewModels;

namespace XemuManager.Desktop.Views
{
    public partial class SettingsPage : ContentPage
    {
        private readonly SettingsViewModel _viewModel;

        public SettingsPage(SettingsViewModel viewModel)
        {
            InitializeComponent();
            // The field holds the same instance the XAML binds to, so Load in OnAppearing
            // refreshes what the page displays.
            BindingContext = _viewModel = viewModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.Load();
        }
    }
}
