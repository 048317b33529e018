/*
 * Builds the system files page, makes the injected view model its binding source, and has that
 * view model check the files again each time the page appears.
 */
using XemuManager.Desktop.ViewModels;

namespace XemuManager.Desktop.Views
{
    public partial class SetupPage : ContentPage
    {
        private readonly SetupViewModel _viewModel;

        public SetupPage(SetupViewModel viewModel)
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
