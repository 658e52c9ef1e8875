using Xamarin.Forms;
using LandeVel.ViewModels;
using LandeVel.Resources;

namespace LandeVel.Views
{
	public partial class SearchPage : ContentPage
	{
		private SearchViewModel viewModel { get; set; }
		public SearchPage()
		{
			InitializeComponent();

            // The view model gets this page so it can rebuild the filter buttons.
            viewModel = new SearchViewModel(this);
            BindingContext = viewModel;

            EntrySearch.Placeholder = AppResources.SearchPlaceholder;

            // The keyboard's return key runs the search button's command, guarded by CanExecute so
            // both paths obey the same rule.
            EntrySearch.Completed += (s, e) =>
            {
                if (BtnSearch.Command.CanExecute(null))
                {
                    BtnSearch.Command.Execute(null);
                }
            };
        }

        public void AddButton(View button)
        {
            buttonsContainer.Children.Add(button);
        }

        public void ClearButtons()
        {
            buttonsContainer.Children.Clear();
        }
    }
}
