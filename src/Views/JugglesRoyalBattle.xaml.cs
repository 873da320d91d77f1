/*
 * Shows the royal battles from the app-wide App._root.AllBattles collection, with each row drawn
 * by BattleListRow. Selecting a row opens BattleDett for that battle, and tapping create_new_bnt
 * opens NewBattle. Both pages receive this page and the royal flag. Pull-to-refresh fetches the
 * user's battles over REST, saves the JSON locally, refills the shared collection and filters the
 * list again.
 */
using MitaTo.ViewsPart;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MitaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JugglesRoyalBattle : ContentPage
    {
        /// <summary>
        /// Never changed, so the list filter and both child pages only ever work with royal
        /// battles.
        /// </summary>
        bool Type_IsRoyal = true;

        public JugglesRoyalBattle()
		{
			InitializeComponent();
            Title = "ROYAL BATTLE";

            NavigationPage.SetBackButtonTitle(this, "");

            var _tap_new_battle = new TapGestureRecognizer()
            {
                Command = new Command((val) => { ApriNewBattle(); })
             };

            create_new_bnt.GestureRecognizers.Add(_tap_new_battle);

            list_view.IsPullToRefreshEnabled = true;
            list_view.IsRefreshing = false;
            list_view.RefreshCommand = this.RefreshCommand;

            DataTemplate _template_list = new DataTemplate(() =>
            {
                return new ViewCell
                {
                    View = new BattleListRow()
                };
            });
            
            list_view.ItemTemplate = _template_list;

            list_view.RowHeight = 130;

            // A row with ID 0 opens nothing.
            list_view.ItemSelected += (sender, e) =>
            {
                if(e.SelectedItem == null)
                    return;
                Battle_DM b = e.SelectedItem as Battle_DM;
                if (b.ID == 0) return;

                BattleDett c = new BattleDett(Type_IsRoyal,this,b.ID);
                Navigation.PushAsync(c);
            };
            // Clearing the selection lets the same row be chosen again, and the selection handler
            // returns early on the resulting null.
            list_view.ItemTapped += (sender, e) => {
                if (e.Item == null)
                    return;

                ((ListView)sender).SelectedItem = null; /// serve x deseleziare dalla list view
            };

        }

        protected override void OnAppearing()
        {
            // The shared collection is filtered again each time the page appears, so changes made
            // while another page was on top are shown.
            list_view.ItemsSource = App._root.AllBattles.Where(b => b.is_royal.Equals(Type_IsRoyal));
            base.OnAppearing();
        }

        private async void ApriNewBattle()
        {
            NewBattle nb = new NewBattle(Type_IsRoyal, this);
            await this.Navigation.PushAsync(nb);

            
        }

        /// <summary>
        /// Command for the Pull to refresh list view
        /// performs an async refresh task
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                // A new Command is built on every read, but the constructor reads this property
                // only once. IsRefreshing wraps the whole awaited refresh.
                return new Command(
                    execute: async () =>
                    {
                        list_view.IsRefreshing = true;

                        await RefreshData();

                        list_view.IsRefreshing = false;
                    });
            }
        }

        /// <summary>
        /// The result is always true. On any response code other than 200, the cache, the
        /// collection and the list stay unchanged.
        /// </summary>
        public async Task<bool> RefreshData()
        {
            string strJSON_battles = "";

            var _user_req = new req_user_DM()
            {
                ID = App.LocalUserID,
                user_activation_key = App.LocalUserToken
            };

            var _restBattle = new ChiamateREST();
            var _res_bat = await _restBattle.GetAllMyBattle(_user_req);

            if (_res_bat.resCode == 200)
            {
                // The whole response is saved, not only its records, and it is written before the
                // shared collection is rewritten.
                strJSON_battles = Newtonsoft.Json.JsonConvert.SerializeObject(_res_bat);

                if (strJSON_battles != "")
                {
                    await App._root.fileService.SaveTextAsync(App._root.LocalBattlesData, strJSON_battles);

                    // The existing collection is cleared and refilled rather than replaced, so
                    // every holder of that instance sees the new battles.
                    App._root.AllBattles.Clear();
                    foreach (var item in _res_bat.records)
                        App._root.AllBattles.Add(item);
                }
                list_view.ItemsSource = App._root.AllBattles.Where(b => b.is_royal.Equals(Type_IsRoyal));
            }
            return true;
        }

    }
}
