/*
 * Checks the entered email and password, sends them to LoginAsync, and on a 200 response copies
 * the returned user into App's static fields, saves it, loads data and closes all modals. The back
 * button is swallowed, and sign-up opens as a modal page.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace MitaTo.Views
{
    public partial class LoginPage : ContentPage
    {
		public LoginPage()
		{
			InitializeComponent();
		}
		protected override void OnAppearing()
		{
		    base.OnAppearing();
		}
		/// <summary>
		/// Returning true consumes the back press, so this page can't be left that way.
		/// </summary>
		protected override bool OnBackButtonPressed() => true;
		async void OnSignUpButtonClicked(object sender, EventArgs e)
		{
			SignUp ImSignUp = new SignUp();
			await Navigation.PushModalAsync(ImSignUp);
		}

		async void OnLoginButtonClicked(object sender, EventArgs e)
		{
			messageLabel.Text = " ";
			// The button is re-enabled only when a check fails or the server rejects the login.
			invia_btn.IsEnabled = false;
			invia_btn.Opacity = 0.8;

			if (string.IsNullOrEmpty(usernameEntry.Text)|| string.IsNullOrEmpty(passwordEntry.Text))
			{
				messageLabel.Text = "All field must be filled";
				invia_btn.IsEnabled = true;
				invia_btn.Opacity = 1;
				return;
			}
			if (Regex.Match(usernameEntry.Text, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$").Success == false)
			{
				messageLabel.Text = "Invalid email address";
				invia_btn.IsEnabled = true;
				invia_btn.Opacity = 1;
				return;
			}
			ChiamateREST cRest = new ChiamateREST();
			login_in_DM loginModel = new login_in_DM()
			{
				user_email = usernameEntry.Text,
				user_pass = passwordEntry.Text,
			};
			login_out_DM loginResponse = await cRest.LoginAsync(loginModel);
			if (loginResponse.resCode != 200)
			{
				messageLabel.Text = loginResponse.resMess;
				invia_btn.IsEnabled = true;
				invia_btn.Opacity = 1;
			}
			else
			{
				// The user fields are set before SaveUserInJsonLocale, and IsUserLoggedIn is set
				// before CaricaDati and UpdateValoriUtente run.
				App.local_userObj = loginResponse;
				App.LocalUserID = App.local_userObj.ID;
				App.LocalUserToken = App.local_userObj.user_activation_key;
				App.LocalUserNicename = App.local_userObj.user_nicename;
				await App._root.SaveUserInJsonLocale();
				App.IsUserLoggedIn = true;
				await App._root.CaricaDati();
				App._root.UserWin.UpdateValoriUtente();
				App._root.ChiudiTutteModal();
			}
		}
	}
}
