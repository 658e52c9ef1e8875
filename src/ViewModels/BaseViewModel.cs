using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace LandeVel.ViewModels
{
    /// <summary>
    /// Property-change plumbing shared by the view models, with the busy flag and title the pages
    /// bind.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private string _title = string.Empty;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Stores the value and notifies only when it differs; onChanged runs before the
        /// notification.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// A tab's header for the paged pages: a bold label that runs select when tapped.
        /// </summary>
        protected static View TabButton(string text, Action select)
        {
            var label = new Label
            {
                Text = text,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontSize = 34
            };
            label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(select) });
            return label;
        }

        /// <summary>
        /// The header of the tab shown gets the primary colour and the others the disabled one.
        /// </summary>
        protected static void SetSelectedButton(IList<View> buttons, int index)
        {
            if (buttons == null) return;

            for (int i = 0; i < buttons.Count; i++)
                buttons[i].SetDynamicResource(Label.TextColorProperty, i == index ? "PrimaryTextColor" : "PrimaryDisableTextColor");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
