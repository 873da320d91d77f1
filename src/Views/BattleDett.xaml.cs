/*
 * Shows one battle. The constructor stores the battle ID, the royal flag and the calling page,
 * sets the title and calls Avvia, which finds the battle in the app's shared battle list and binds
 * to it. That binding triggers OnBindingContextChanged, which fills in the local user's avatar,
 * name, team and shirt, a stadium banner and one row per participant. The send button is shown
 * only when the local user's row is pending. The go button opens the juggle page with the bound
 * battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MitaTo.Views
{
	public partial class BattleDett : ContentPage
	{

		bool BoolRoyal;
		readonly ContentPage ChiChiama;
		public int BattleID;
		int is_royal;

		public List<Image> StadiInPage;

		public List<Battle_users_DM> UpAmici;

		Battle_DM data;

		public BattleDett(bool _is_royal, ContentPage _chi_chiama, int _battleID)
		{
			BattleID = _battleID;
			BoolRoyal = _is_royal;
			is_royal = BoolRoyal ? 1 : 0;
			ChiChiama = _chi_chiama;
			InitializeComponent();

			if (BoolRoyal)
			{
				Title = "ROYAL BATTLE";
			}
			else
			{
				Title = "SINGLE BATTLE";
			}

			NavigationPage.SetBackButtonTitle(this, "");

			Avvia();
		}


		public void Avvia()
		{
			// Checks every battle. If several share the ID, the last one is bound; if none does,
			// the binding context is left as it was.
			foreach (Battle_DM B in App._root.AllBattles)
			{
				if (B.ID == BattleID)
				{
					BindingContext = B;
				}
			}

			StadiInPage = new List<Image>();
			UpAmici = new List<Battle_users_DM>();
		}

		protected override void OnBindingContextChanged()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// Hidden by default, and shown below only when the local user's row is still
				// pending.
				invia_btn.IsVisible = false;

				data = (Battle_DM)BindingContext;

				if (data == null)
				{
					base.OnBindingContextChanged();
					return;
				}

				if(!string.IsNullOrEmpty(App.local_userObj.image_path))
				{
					my_avatar.Source = ImageSource.FromUri(new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + Constants.RemoteImageFolderUserCircle + App.local_userObj.image_path));
				}
				else
				{
					my_avatar.Source = "user";
				}

				if(!string.IsNullOrEmpty(App.local_userObj.user_nicename))
				{
					my_user_nicename.Text = App.local_userObj.user_nicename;
				}
				else
				{
					my_user_nicename.Text = "";
				}

				if(!string.IsNullOrEmpty(App.local_userObj.team))
				{
					my_team.Text = App.local_userObj.team.ToUpper();
				}
				else
				{
					my_team.Text = "";
				}

				string maglia_img = "maglietta_01.png";
				if (!string.IsNullOrEmpty(App.local_userObj.t_shirt_path))
				{
					maglia_img = App.local_userObj.t_shirt_path;
				}
				my_maglia.Source = ImageSource.FromUri(new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + "magliette/" + maglia_img));


				stadi_cnt.Children.Clear();
				// Keeps the banner at a 0.482 height-to-width ratio: on a 400-unit-wide screen the
				// container requests 192.8 and the image 192 after the int cast.
				stadi_cnt.HeightRequest = App.ScreenWidth * 0.482;
				Image I = new Image
				{
					WidthRequest = App.ScreenWidth,
					HeightRequest = (int)(App.ScreenWidth * 0.482),
					VerticalOptions = LayoutOptions.StartAndExpand,
					HorizontalOptions = LayoutOptions.Start,
					Source = new UriImageSource
					{
						Uri = new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + "stadium/rett/" + data.img_stadio + ".jpg"),
						CachingEnabled = true,
						CacheValidity = new TimeSpan(10, 00, 00, 00)
					}
				};
				stadi_cnt.Children.Add(I);

				friends_cnt.Children.Clear();
				// Sorting ascending and then reversing puts the most juggles first, so 5, 12, 3
				// becomes 12, 5, 3.
				List<Battle_users_DM> RowsAmici = data.utenti.OrderBy(o => o.num_juggle).ToList();
				RowsAmici.Reverse();
				foreach (Battle_users_DM user in RowsAmici)
				{
					MitaTo.ViewsPart.FriendsListSimpleRow F = new MitaTo.ViewsPart.FriendsListSimpleRow
					{
						BindingContext = user
					};
					friends_cnt.Children.Add(F);

					if(user.id_user == App.LocalUserID && user.is_pending)
					{
						invia_btn.IsVisible = true;
					}
				}

			});
			base.OnBindingContextChanged();

		}


		public void UpdateJuggleFatti(int _JuggleFatti)
		{
			// Ignores the count and reloads the battle from the shared list by running Avvia
			// again.
			Avvia();

		}

		async void OnGoButtonClicked(object sender, EventArgs e)
		{
		    GoJuggle GJ = new GoJuggle(data, this);          
		    await Navigation.PushAsync(GJ);
		}
	}
}
