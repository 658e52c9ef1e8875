/*
 * Sets up a search page whose binding context is a SearchViewModel given a reference to the page.
 * Finishing input in the search entry runs the search button's command. AddButton and ClearButtons
 * add or remove views in the page's button container.
 */
using Xamarin.Forms;
using LandeVel.ViewModels;
using LandeVel.Resources;
using PanCardView;

namespace LandeVel.Views
{
	public partial class SearchPage : ContentPage
	{
		private SearchViewModel viewModel { get; set; }
		public SearchPage()
		{
			InitializeComponent();

            viewModel = new SearchViewModel(this);
            BindingContext = viewModel;

            EntrySearch.Placeholder = AppResources.SearchPlaceholder;

            // Pressing return runs the same command as the button, but only when CanExecute allows
            // it.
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
