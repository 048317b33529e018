/*
 * Builds the emulator page, makes the injected view model its binding source, and has that view
 * model read the installed version each time the page appears.
 */
using XemuManager.Desktop.ViewModels;

namespace XemuManager.Desktop.Views
{
    public partial class EmulatorPage : ContentPage
    {
        private readonly EmulatorViewModel _viewModel;

        public EmulatorPage(EmulatorViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.Load();
        }
    }
}
