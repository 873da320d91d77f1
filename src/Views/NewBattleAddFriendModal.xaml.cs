/*
 * Shows the user's confirmed friends, those not pending, in a modal list, and passes a chosen
 * friend to the battle page that opened it. The constructor sets up the row template and
 * pull-to-refresh. Each appearance re-wires the close tap and reloads the filtered list; the
 * selection handlers are attached only once. A refresh fetches friends over REST, caches the JSON
 * to a file, then refills the shared AllFriends collection and rebinds the list.
 */
using MitaTo.ViewsPart;
using Plugin.BLE.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MitaTo.Views
{
    public partial class NewBattleAddFriendModal : ContentPage
    {

        /// <summary>
        /// Receives each friend the user selects, through AddAmicoToBattle.
        /// </summary>
        NewBattle Chi_chiama;
        bool ListaSottoscritta;

        public NewBattleAddFriendModal(NewBattle _chi_chiama)
        {
            Chi_chiama = _chi_chiama;


            InitializeComponent();

            list_view.IsPullToRefreshEnabled = true;
            list_view.IsRefreshing = false;
            list_view.RefreshCommand = RefreshCommand;

            DataTemplate DT_fl_row = new DataTemplate(() =>
            {
                return new ViewCell { View = new FriendsListRow()};
            });

            list_view.ItemTemplate = DT_fl_row;

            list_view.RowHeight = 100;
        }

        protected override void OnAppearing()
        {
            // OnAppearing runs on every appearance, so the old recognizer is removed first;
            // otherwise the close taps would stack up.
            x_back_btn.GestureRecognizers.Clear();

            TapGestureRecognizer CloseTap_rec = new TapGestureRecognizer
            {
                Command =
                    new Command((val) => {

                        App.XcloseOnTap();
                    })
            };

            x_back_btn.GestureRecognizers.Add(CloseTap_rec);

            //carico lista
            list_view.ItemsSource = App._root.AllFriends.Where(o =>
            o.is_pending.Equals(false));

            // Subscribed on the first appearance only, so a reappearance of the page adds no
            // second handler.
            if (ListaSottoscritta) return;
            ListaSottoscritta = true;
            list_view.ItemSelected += (sender, e) =>
            {

                // Clearing the selection in ItemTapped raises ItemSelected again with null, and
                // that call stops here.
                if (e.SelectedItem == null) return;

                friends_DM fr = e.SelectedItem as friends_DM;

                // A row whose ID is 0 is never added to the battle.
                if (fr.ID == 0) return;

                Chi_chiama.AddAmicoToBattle(fr);         

            };

            list_view.ItemTapped += (sender, e) =>
            {
                // After a tap the selection is cleared, so tapping the same friend again still
                // raises ItemSelected.
                if (e.Item == null)
                    return;

                ((ListView)sender).SelectedItem = null;
            };

        }


        /// <summary>
        /// Each read of this property builds a new Command; the constructor reads it once.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            list_view.IsRefreshing = true;

           await RefreshData();

            list_view.IsRefreshing = false;

        });

        public async Task<bool> RefreshData()
        {

            string friendsList = "";

            req_user_DM U_record = new req_user_DM
            {
                ID = App.LocalUserID
            };

            ChiamateREST REST_service = new ChiamateREST();

            listfriends_out_DM friendOut = await REST_service.GetFriends(U_record);

            // Any code other than 200 leaves the cache and the list unchanged.
            if (friendOut.resCode == 200)
            {
                //Cache
                friendsList = Newtonsoft.Json.JsonConvert.SerializeObject(friendOut);

                if (friendsList != "")
                {
                    // The cache file is written before the in-memory list is replaced.
                    await App._root.fileService.SaveTextAsync(App._root.LocalFriendsListData, friendsList);

                    App._root.AllFriends.Clear();

                    foreach (var Friend in friendOut.records)
                    {
                        App._root.AllFriends.Add(Friend);
                    }

                    // The filtered list raises no change events, so it is set again to show the
                    // new friends.
                    list_view.ItemsSource = App._root.AllFriends.Where(o =>
                    o.is_pending.Equals(false));
                }

            }

            // Returns true whatever the response code was.
            return true;

        }
    }
}
