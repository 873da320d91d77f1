using System;
using System.Collections.Generic;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Newtonsoft.Json;

namespace MitaTo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListFriendsPage : ContentPage
	{
        public ListFriendsPage()
		{
			InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            //Add friends with ApriCercaNewFriends
            TapGestureRecognizer btnAddF = new TapGestureRecognizer() { Command = new Command((val) => ApriCercaNewFriends()) };
            this.add_friends_bnt.GestureRecognizers.Add(btnAddF);

            //List
            list_view.IsPullToRefreshEnabled = true;
            list_view.IsRefreshing = false;
            list_view.RefreshCommand = this.RefreshCommand;


            DataTemplate dt = new DataTemplate(() =>
            {
                var cell = new ViewCell { View = new MitaTo.ViewsPart.FriendsListRow() };
                return cell;
            });
            list_view.ItemTemplate = dt;
            list_view.RowHeight = 100;
            list_view.ItemsSource = App._root.AllFriends;

            list_view.ItemSelected += (sender, e) => {
                // Clearing the selection in the ItemTapped handler raises ItemSelected again with
                // a null item, and this check ignores that second event.
                if (e.SelectedItem == null)
                {
                    return;
                }
                friends_DM oTemp = e.SelectedItem as friends_DM;
                // Rows whose ID is 0 open no detail page.
                if (oTemp.ID == 0)
                {
                    return;
                }
                // The detail page gets this page as its constructor argument and the tapped friend
                // as its binding context.
                var detailsPage = new ListFriendsPageDett(this) { BindingContext = oTemp };
                Navigation.PushAsync(detailsPage);
            };

            // Clearing the selection after each tap lets the same row be tapped again and fire
            // ItemSelected once more.
            list_view.ItemTapped += (sender, e) => { //per rimuovere la selezione della row
                if (e.Item == null)
                    return;
                ((ListView)sender).SelectedItem = null;
            };

        }

        private async void ApriCercaNewFriends()
        {
            Friends_CercaNew NewF = new Friends_CercaNew (this);
            await App.OpenModalWin(NewF);
        }


        /// <summary>
        /// Each read builds a new Command; the constructor reads it once for the pull-to-refresh
        /// gesture. The spinner stays on until RefreshData finishes.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    list_view.IsRefreshing = true;
                    await RefreshData();
                    list_view.IsRefreshing = false;
                });
            }
        }

        /// <summary>
        /// Fetches the friends of the local user from the REST service. Only on a 200 response is
        /// the result saved to the local friends file and copied into the shared list. It returns
        /// true whatever the response code, and on any other code the list keeps its old items.
        /// </summary>
        public async Task<bool> RefreshData()
        {
            string resultAll = "";

            req_user_DM oReq = new req_user_DM { ID = App.LocalUserID };
            ChiamateREST oRest = new ChiamateREST();
            listfriends_out_DM friendOut = await oRest.GetFriends(oReq);
            if (friendOut.resCode == 200)
            {
                resultAll = JsonConvert.SerializeObject(friendOut);
                if (resultAll != "")
                {
                    // The file is written before the in-memory list changes.
                    await App._root.fileService.SaveTextAsync(App._root.LocalFriendsListData, resultAll);

                    // The list is cleared and refilled in place rather than replaced, so the
                    // ItemsSource set in the constructor still refers to it.
                    App._root.AllFriends.Clear();
                    foreach (var i in friendOut.records)
                        {
                            App._root.AllFriends.Add(i);
                        }
                    
                }
            }

            return true;
        }


	}
}
