/*
 * Builds the library page, makes the injected view model its binding source, and has that view
 * model rescan or refresh each time the page appears.
 */
namespace XemuManager.Desktop.Views
{
    public partial class LibraryPage : global::Microsoft.Maui.Controls.ContentPage
    {
        private readonly global::XemuManager.Desktop.ViewModels.LibraryViewModel _viewModel;

        public LibraryPage(XemuManager.Desktop.ViewModels.LibraryViewModel viewModel)
        {
            this.InitializeComponent();
            this.BindingContext = (_viewModel = viewModel);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel.AppearAsync();
        }
    }
}
