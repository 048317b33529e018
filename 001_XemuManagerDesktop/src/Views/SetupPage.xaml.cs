/*
 * Builds the system files page, makes the injected view model its binding source, and has that
 * view model check the files again each time the page appears.
 */
namespace XemuManager.Desktop.Views
{
    public partial class SetupPage : global::Microsoft.Maui.Controls.ContentPage
    {
        private readonly global::XemuManager.Desktop.ViewModels.SetupViewModel _viewModel;

        public SetupPage(XemuManager.Desktop.ViewModels.SetupViewModel viewModel)
        {
            this.InitializeComponent();
            this.BindingContext = (_viewModel = viewModel);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.Load();
        }
    }
}
