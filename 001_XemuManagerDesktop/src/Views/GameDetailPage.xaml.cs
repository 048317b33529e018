/*
 * Builds the game detail page, makes the injected view model its binding source, and has that
 * view model show the stored stats again each time the page appears.
 */
namespace XemuManager.Desktop.Views
{
    public partial class GameDetailPage : global::Microsoft.Maui.Controls.ContentPage
    {
        private readonly global::XemuManager.Desktop.ViewModels.GameDetailViewModel _viewModel;

        public GameDetailPage(XemuManager.Desktop.ViewModels.GameDetailViewModel viewModel)
        {
            this.InitializeComponent();
            this.BindingContext = (_viewModel = viewModel);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.ShowStats();
        }
    }
}
