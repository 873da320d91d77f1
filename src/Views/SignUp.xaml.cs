/*
 * Sign-up page that validates four entry fields, sends a registration request and, on a 200
 * response, stores the returned user in App state and a local file, then loads data and closes
 * modals. The constructor wires a tap on the back control to App.XcloseOnTap. The click handler
 * disables the button while it validates and awaits the request, and re-enables it on both the
 * success and the error path.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MitaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUp : ContentPage
    {
        private ISaveAndLoad fileService = DependencyService.Get<ISaveAndLoad>();

        public SignUp()
        {
            InitializeComponent();

            var x = new TapGestureRecognizer
            {
                Command = new Command((val) =>
                {
                    App.XcloseOnTap();

                })
            };

            x_back_btn.GestureRecognizers.Add(x);

            messageLabel.Text = " ";
        }

        async void OnSignUpButtonClicked(object sender, EventArgs e)
        {
            messageLabel.Text = " ";

            // inputErr collects one line per failed check, and globalErr marks the empty-field
            // case.
            string inputErr = ""; var globalErr = false;

            registrati_btn.IsEnabled = false;
            registrati_btn.Opacity = 0.8;

            // The empty check runs first, so the regex and Length never see a null Text.
            if ((string.IsNullOrEmpty(usernameEntry.Text)) || (string.IsNullOrEmpty(passwordEntry.Text)) || (string.IsNullOrEmpty(nameEntry.Text)) || (string.IsNullOrEmpty(surnameEntry.Text)))
            {
                inputErr = inputErr + "All field must be filled\n";
                globalErr = true;
            }
            else
            {
                if (!Regex.Match(usernameEntry.Text, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$").Success)
                {
                    inputErr = inputErr + "Invalid email address\n";
                }

                // "abcd" (4 characters) is rejected and "abcde" passes.
                if (passwordEntry.Text.Length < 5)
                {
                    inputErr = inputErr + "The password is too short\n";
                }
            }

            // The request is sent only when no check added a message.
            if (string.IsNullOrEmpty(inputErr))
            {
                var cRest = new ChiamateREST();

                var regModel = new reg_in_DM
                {
                    user_email = usernameEntry.Text,
                    user_pass = passwordEntry.Text,
                    user_name = nameEntry.Text,
                    user_surname = surnameEntry.Text
                };

                var regResponse = await cRest.SignupAsync(regModel);

                // Any other code shows the server's resMess instead.
                if (regResponse.resCode == 200)
                {
                    App.local_userObj = regResponse;
                    App.LocalUserID = App.local_userObj.ID;
                    App.LocalUserToken = App.local_userObj.user_activation_key;

                    string userStr = Newtonsoft.Json.JsonConvert.SerializeObject(regResponse);
                    // The user is persisted as JSON under App.LocalUserData before being marked
                    // logged in and loading data.
                    if (userStr != "")
                        await App._root.fileService.SaveTextAsync(App.LocalUserData, userStr);

                    App.IsUserLoggedIn = true;

                    await App._root.CaricaDati();

                    App._root.ChiudiTutteModal();
                }
                else
                    messageLabel.Text = regResponse.resMess;
            }
            else
            {
                // Here inputErr holds only the empty-field line, so a fixed "Error!" message
                // replaces it.
                if (globalErr)
                    messageLabel.Text = "Error! All field must be filled\n";
                else
                    messageLabel.Text = inputErr;
            }

            registrati_btn.IsEnabled = true;
            registrati_btn.Opacity = 1;
        }
    }
}
