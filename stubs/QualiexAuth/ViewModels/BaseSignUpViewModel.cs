// Stand-in for the QualiexAuth sign-in library (not served here): the sign-up view model that the app's SignUpViewModel completes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace QualiexAuth.ViewModels
{
    public abstract class BaseSignUpViewModel : INotifyPropertyChanged
    {
        private readonly AuthClient client;

        protected BaseSignUpViewModel(string companyIdentifier, int appGroupId, string clientId, EEnvironmentType environmentType, int expiresIn)
        {
            client = new AuthClient(companyIdentifier, clientId, null, environmentType);
            SignUpCommand = new Command(async () => await SignUp());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string name;
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        private string email;
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        private string password;
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        private string confirmPassword;
        public string ConfirmPassword
        {
            get => confirmPassword;
            set => SetProperty(ref confirmPassword, value);
        }

        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public ICommand SignUpCommand { get; }

        public abstract bool Validade();

        public abstract Task ShowMessage(string message);

        public abstract void SaveCredentials(Token token);

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(name);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private async Task SignUp()
        {
            if (IsBusy || !Validade())
                return;

            IsBusy = true;
            try
            {
                var token = await client.SignUpAsync(Name, Email, Password);
                if (token == null)
                    await ShowMessage("Não foi possível criar a conta.");
                else
                    SaveCredentials(token);
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
