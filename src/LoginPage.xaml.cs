/*
 * Runs the login screen: each input is disabled and a busy indicator shown during any network
 * call. When the device has network access, construction first tries any saved token. Otherwise
 * the user enters URL, username and password, and the Return key moves through the fields to
 * submit. Either route, on success, loads the item database and replaces the app's main page.
 * Failures show App.LastError in an alert.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EASYKASIR.Models;

namespace EASYKASIR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage() {
            InitializeComponent();
            Init();

            // The saved-token check is attempted only with Internet or Local access. Otherwise the
            // form stays enabled for manual login.
            if(Connectivity.NetworkAccess == NetworkAccess.Internet ||
                Connectivity.NetworkAccess == NetworkAccess.Local) {
                checkExistingToken();
            }            

            // checkExistingToken is async void, so this binding runs once that call reaches its
            // first await, while validation may still be pending.
            Layout_Form.BindingContext = App.ConfigDB.Config;
        }

        public void Init() {
            this.BackgroundColor = Constants.BackgroundColor;
            lbl_Username.TextColor = Constants.MainTextColor;
            lbl_Password.TextColor = Constants.MainTextColor;

            toggleForm(true);

            img_Logo.HeightRequest = Constants.LogoHeight;

            App.CheckInternet(this.lbl_NoInternet, this);
            
            txt_URL.Completed += (s, e) => txt_Username.Focus();
            txt_Username.Completed += (s, e) => txt_Password.Focus();
            txt_Password.Completed += (s, e) => Button_Clicked(s, e);
        }

        private void toggleForm(bool status) {
            // The indicator is visible exactly while the inputs are disabled.
            indicator_login.IsVisible = !status;
            txt_Username.IsEnabled = status;
            txt_Password.IsEnabled = status;
            txt_URL.IsEnabled = status;
        }

        private async void navigateToMainPage() {
            // Only Android swaps the main page, after one second. On other platforms the page
            // stays put.
            if (Device.RuntimePlatform == "Android") {
                await Task.Delay(1000);
                Application.Current.MainPage = new Views.MainPage();
            }
        }

        public async void checkExistingToken() {
            // Without a saved token it returns before disabling the form.
            if (!App.LoginControl.IsTokenSaved) return;

            toggleForm(false); // Disable all interactions

            
            bool login_status = await App.LoginControl.ValidateExistingToken(null);
            if (!login_status) {
                string last_error = App.LastError;
                // An empty LastError suppresses the alert.
                if(last_error != "") await DisplayAlert("Error", last_error, "OK");
            }
            else
            {
                await App.ItemDB.LoadItemDB();
                navigateToMainPage();
            }

            // The form is re-enabled two seconds later in both outcomes.
            await Task.Delay(2000);
            toggleForm(true);
        }

        async void Button_Clicked(object sender, EventArgs e) {
            User user = new User(1, txt_Username.Text, txt_Password.Text);

            toggleForm(false);

            var login_status = await App.LoginControl.Login(user);
            if (!login_status) {
                await DisplayAlert("Error", App.LastError, "OK");
                toggleForm(true);
                return;
            }

            // Config bound to the form is persisted only after a successful login.
            App.ConfigDB.SaveConfig(null);
            
            await App.ItemDB.LoadItemDB();

            navigateToMainPage();

            await Task.Delay(2000);
            toggleForm(true);
        }
    }
}
