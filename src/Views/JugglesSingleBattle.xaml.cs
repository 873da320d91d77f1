/*
 * Lists the current user's battles whose is_royal matches Type_IsRoyal, and opens pages to create
 * a battle or view one. The list reads from the shared App._root.AllBattles collection and is
 * filtered again each time the page appears. Pull-to-refresh calls RefreshData, which fetches
 * battles over REST, saves the response to a local file, replaces the shared collection and
 * rebinds the list. Both child pages get this page and the same royal flag.
 */
using MitaTo.ViewsPart;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Linq;

namespace MitaTo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class JugglesSingleBattle : ContentPage
	{
        /// <summary>
        /// Filter key for the list, also passed to NewBattle and BattleDett.
        /// </summary>
        bool Type_IsRoyal;

        public JugglesSingleBattle ()
		{
			InitializeComponent ();

            Title = "SINGLE BATTLE";
            NavigationPage.SetBackButtonTitle(this, "");

			var tapGestureRecognizer = new TapGestureRecognizer();
		    tapGestureRecognizer.Command = new Command((val) => ApriNewBattle());
			create_new_bnt.GestureRecognizers.Add(tapGestureRecognizer);

            list_view.IsPullToRefreshEnabled = true;
            list_view.IsRefreshing = false;
            list_view.RefreshCommand = RefreshCommand;

            list_view.ItemTemplate = new DataTemplate(() => {
                BattleListRow myCell = new MitaTo.ViewsPart.BattleListRow();

                return new ViewCell
                {
                    View = myCell
                };
            });

            list_view.RowHeight = 130;

            list_view.ItemSelected += (sender, e) =>
            {
                // Clearing the selection in ItemTapped raises this event again with a null item,
                // so that call must stop here.
                if (e.SelectedItem == null)
                    return;
                Battle_DM b = e.SelectedItem as Battle_DM;

                // Rows with ID 0 open no detail page.
                if (b.ID == 0)
                    return;
                
                BattleDett page = new BattleDett(Type_IsRoyal, this, b.ID);
                Navigation.PushAsync(page);
            };

            // Clearing the selection lets the same row be selected again later, since ItemSelected
            // fires only when the selection changes.
            list_view.ItemTapped += (sender, e) =>
            {
                if (e.Item == null)
                    return;
                ((ListView)sender).SelectedItem = null;
            };
        }

        protected override void OnAppearing()
        {
            list_view.ItemsSource = App._root.AllBattles.Where(b => b.is_royal.Equals(Type_IsRoyal));
            base.OnAppearing();
        }

        private async void ApriNewBattle()
        {
            NewBattle novo = new NewBattle(Type_IsRoyal, this);
            await Navigation.PushAsync(novo);

        }

        public ICommand RefreshCommand
        {
            get
            {
                // The spinner is shown only while RefreshData runs.
                return new Command(async () => {
                    list_view.IsRefreshing = true;
                    await RefreshData();
                    list_view.IsRefreshing = false;
                });
            }
        }

        public async Task<bool> RefreshData()
        {
            string strDTResult = "";

            //Richiamo il REST per leggere le Battaglie
            req_user_DM user = new req_user_DM();
            user.ID = App.LocalUserID;
            user.user_activation_key = App.LocalUserToken;

            ChiamateREST iRest = new ChiamateREST();
            // The request carries the locally stored user ID and activation key.
            Battles_out_DM iBattlesIN = await iRest.GetAllMyBattle(user);

            if (iBattlesIN.resCode == 200)
            {
                // The whole response object, not only its records, is written to the file.
                strDTResult = JsonConvert.SerializeObject(iBattlesIN);


                //Salvo su file la mia lista di battaglie
                if (strDTResult != "")
                {
                    await App._root.fileService.SaveTextAsync(App._root.LocalBattlesData, strDTResult);

                    // On a 200 response, the shared list is emptied and refilled in place, so
                    // other code holding the collection sees the new records.
                    App._root.AllBattles.Clear();

                    foreach (Battle_DM b in iBattlesIN.records)
                    {
                        App._root.AllBattles.Add(b);
                    }
                }

                // Reassigning the source makes the list enumerate the refilled collection. A
                // non-200 response leaves the list unchanged.
                list_view.ItemsSource = App._root.AllBattles.Where(b => b.is_royal.Equals(Type_IsRoyal));
            }

            // Returns true whatever the response code.
            return true;
        }
    }
}
