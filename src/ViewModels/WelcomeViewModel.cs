/*
 * Drives a three-step welcome carousel. CurrentIndex selects the step, and its setter keeps
 * CanGoBack false only on the first step. NextCommand advances the step; past the last item it
 * marks the first run as done and replaces the main page with a LoginPage inside a NavigationPage.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using LandeVel.Resources;
using LandeVel.Helpers;
using LandeVel.Models;
using QualiexAuth;
using LandeVel.Views;

namespace LandeVel.ViewModels
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class WelcomeViewModel : BaseViewModel
    {
        private int _currentIndex;
        public int CurrentIndex
        {
            get => _currentIndex;
            set
            {
                SetProperty(ref _currentIndex, value);
                // CanGoBack is true for every index other than 0.
                CanGoBack = (CurrentIndex != 0);
            }
        }

        private ObservableCollection<string> _items;
        public ObservableCollection<string> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        private bool _canGoBack;
        public bool CanGoBack
        {
            get => _canGoBack;
            set => SetProperty(ref _canGoBack, value);
        }

        private string _welcomeLabel;
        public string WelcomeLabel
        {
            get => _welcomeLabel;
            set => SetProperty(ref _welcomeLabel, value);
        }

        private string _welcomeText1;
        public string WelcomeText1
        {
            get => _welcomeText1;
            set => SetProperty(ref _welcomeText1, value);
        }

        private string _welcomeText2;
        public string WelcomeText2
        {
            get => _welcomeText2;
            set => SetProperty(ref _welcomeText2, value);
        }

        private string _welcomeText3;
        public string WelcomeText3
        {
            get => _welcomeText3;
            set => SetProperty(ref _welcomeText3, value);
        }

        public Command NextCommand { get; }
        public Command BackCommand { get; }

        public WelcomeViewModel()
        {
            CurrentIndex = 0;
            // The three entries set the step count, and ExecuteNextCommand uses Items.Count to
            // find the last step.
            this.Items = new ObservableCollection<string>
            {
                "first",
                "second",
                "third"
            };
            WelcomeLabel = AppResources.WelcomeTo;
            WelcomeText1 = AppResources.WelcomeText1;
            WelcomeText2 = AppResources.WelcomeText2;
            WelcomeText3 = AppResources.WelcomeText3;

            NextCommand = new Command(ExecuteNextCommand);
            BackCommand = new Command(ExecuteBackCommand);
        }

        private void ExecuteNextCommand(object obj)
        {
            // Example: at index 1, 1+1 < 3, so the index becomes 2; at index 2, 3 is not below 3,
            // so the welcome ends.
            if (this.CurrentIndex + 1 < Items.Count)
            {
                CurrentIndex += 1;
            }
            else
            {
                // Clearing this flag records that the welcome has been completed before the login
                // page replaces the carousel as the root.
                User.FirstTimeInApp = false;
                Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new LoginPage());
            }
        }

        private void ExecuteBackCommand(object obj)
        {
            // Moves back one step; CanGoBack is recomputed by the CurrentIndex setter.
            CurrentIndex -= 1;
        }
    }
}
