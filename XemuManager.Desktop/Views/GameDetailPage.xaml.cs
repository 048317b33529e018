/*
 * Builds the game detail page, makes the injected view model its binding source, and has that
 * view model show the stored stats again each time the page appears.
 */
using XemuManager.Desktop.ViewModels;

namespace XemuManager.Desktop.Views
{
    public partial class GameDetailPage : ContentPage
    {
        private readonly GameDetailViewModel _viewModel;

        public GameDetailPage(GameDetailViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.ShowStats();
        }
    }
}
