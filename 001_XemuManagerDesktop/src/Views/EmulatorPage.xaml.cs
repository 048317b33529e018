/*
 * Builds the emulator page, makes the injected view model its binding source, and has that view
 * model read the installed version each time the page appears.
 */
namespace XemuManager.Desktop.Views
{
    public partial class EmulatorPage : global::Microsoft.Maui.Controls.ContentPage
    {
        private readonly global::XemuManager.Desktop.ViewModels.EmulatorViewModel _viewModel;

        public EmulatorPage(XemuManager.Desktop.ViewModels.EmulatorViewModel viewModel)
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
