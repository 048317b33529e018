/*
 * Builds the library page, makes the injected view model its binding source, and has that view
 * model rescan or refresh each time the page appears.
 */
using XemuManager.Desktop.ViewModels;

namespace XemuManager.Desktop.Views
{
    public partial class LibraryPage : ContentPage
    {
        private readonly LibraryViewModel _viewModel;

        public LibraryPage(LibraryViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel.AppearAsync();
        }
    }
}
