/*
 * Profile editing page that fills its entry boxes from the stored User fields when it is built
 * and, when Save is clicked, writes the edited values back to User, syncs them through
 * ApiSyncService, then leaves the page. The profile image travels as a base64 string kept on the
 * view model.
 */
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Services;
using LandeVel.Resources;
using LandeVel.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditProfile : ContentPage
	{

        public EditProfileViewModel viewModel;

        public EditProfile()
		{
			InitializeComponent();

            // The view model must exist before LoadDataUser runs, because that method sets its
            // image properties.
            viewModel = new EditProfileViewModel();

            BindingContext = viewModel;
            
            BtnSave.Clicked += SaveUser;           

            LoadDataUser();

            BtnSave.Text = AppResources.Save;

            NameUser.Text = AppResources.LabelName;
            MobilePhoneUser.Text = AppResources.LabelCellPhone;
            PhoneUser.Text = AppResources.LabelPhone;

            CompanyNameUser.Text = AppResources.LabelCustomer;
            CompanyPhoneUser.Text = AppResources.LabelPhoneCustomer;

            SwitchPassword.Text = AppResources.LabelSwitchPass;

            btnGoogleSignIn.Text = AppResources.SignInWithGoogle;
            btnLinkedinSignIn.Text = AppResources.SignInWithLinkedin;
        }

        private void SaveUser(object sender, EventArgs e)
        {
            // The image comes from the view model, which LoadDataUser seeded with the stored
            // value, so it stays the same unless the view model's value changes.
            User.ImageProfile = viewModel.ImageBase64;
            User.Name = NameEntryUser.Text;
            User.MobileNumber = MobilePhoneEntryUser.Text;
            User.PhoneNumber = PhoneEntryUser.Text;
            User.CompanyName = CompanyNameEntryUser.Text;
            User.CompanyPhoneNumber = CompanyPhoneEntryUser.Text;

            // The connection is disposed as soon as SaveUserData returns, before the page is
            // popped.
            using (var conn = App.GetConnection())
                new ApiSyncService(conn).SaveUserData();
            
            Application.Current.MainPage.Navigation.PopAsync();
        }

        private void LoadDataUser()
        {
            // When the stored image is null, empty or whitespace, the "user_default" image is
            // shown instead.
            viewModel.ImgSource = !string.IsNullOrWhiteSpace(User.ImageProfile) ? Util.ConvertBase64ToImageSource(User.ImageProfile) : "user_default";
            viewModel.ImageBase64 = User.ImageProfile;
            NameEntryUser.Text = User.Name;
            MobilePhoneEntryUser.Text = User.MobileNumber;
            PhoneEntryUser.Text = User.PhoneNumber;
            CompanyNameEntryUser.Text = User.CompanyName;
            CompanyPhoneEntryUser.Text = User.CompanyPhoneNumber;
        }
    }
}
