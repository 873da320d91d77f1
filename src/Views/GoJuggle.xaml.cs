/*
 * Runs a juggle-counting session against a connected BLE device, either as free play or as a turn
 * in a battle. A tap on the start control either starts a session (reset, send the juggle action,
 * start updates, listen) or, while STOP is shown, stops it by hand and leaves the page. While
 * listening, each packet passed to LeggiDatiDaBLE is compared with the previous one. New packets
 * update the count and calories, and four repeats after a positive count trigger the automatic
 * stop that uploads the session. Session counters are shared fields reset on the main thread, and
 * App._root.GoJuggleWin is set by the constructors and Avvia and cleared on back or manual stop.
 */
using Newtonsoft.Json;
using Plugin.BLE;
using System.Threading.Tasks;
using Xamarin.Forms;
using System;
using System.Linq;

namespace MitaTo.Views
{
    public partial class GoJuggle : ContentPage
    {
        /// <summary>
        /// Chooses the automatic-stop path. True uploads to the battle and returns to the caller;
        /// false uploads personal totals and offers RESTART.
        /// </summary>
        public bool Is_Battle;
        /// <summary>
        /// Battle whose ID is sent with the count and whose stadium image becomes the background;
        /// null with the title-only constructor.
        /// </summary>
        public Battle_DM MyBattle;
        #region VAR

        TapGestureRecognizer tgr_start;
        /// <summary>
        /// Caller page that receives the final count through UpdateJuggleFatti after a battle
        /// upload.
        /// </summary>
        private BattleDett ChiChiama;

        /// <summary>
        /// Gate for LeggiDatiDaBLE: packets are ignored unless this is true.
        /// </summary>
        private bool IsJuggleListening;
        private bool IsFirstTime = true;
        /// <summary>
        /// True when a tap should start a session, false while STOP is shown; CambiaTasto keeps it
        /// in step with the button text.
        /// </summary>
        private bool functionIsStart = true;

        /// <summary>
        /// Local_CountSessionJuggle is the latest device count minus the start value, and
        /// CountSessionJuggle is the highest of these, shown and uploaded. Both are -1 after a
        /// reset, so the first packet (difference 0) still counts as an increase.
        /// </summary>
        private int Local_CountSessionJuggle = 0;
        private int CountSessionJuggle = 0;
        /// <summary>
        /// -1 means no baseline yet; the first packet of a session sets it.
        /// </summary>
        private int StartAtSessionJuggle = 0;
        /// <summary>
        /// Consecutive packets identical to the previous one.
        /// </summary>
        private int Conta_volte_uguale = 0;
        private int Conta_Calorie = 0;

        /// <summary>
        /// Starts empty so the first non-empty packet never matches it.
        /// </summary>
        private byte[] pre_JuggleByteArr = new byte[] { };

        #endregion

        protected override void OnAppearing()
        {
            // The connection check runs only on the first appearance, not on later returns to the
            // page.
            if (IsFirstTime)
            {
                IsFirstTime = false;

                CheckIsConnet();
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {

            App._root.GoJuggleWin = null;

            InizializzaDatiSessione();
            CambiaTasto("START");

            return base.OnBackButtonPressed();
        }

        public GoJuggle(string _title)
        {
            BackgroundColor = (Color)App.Resou["BluScuro"];
            BackgroundImage = "bg_stadio";

            Title = _title;

            App._root.GoJuggleWin = this;
            Is_Battle = false;

            // Taps call VaiAction, which picks start or stop from functionIsStart.
            tgr_start = new TapGestureRecognizer
            {
                Command = new Command((val) => VaiAction())
            };

            Avvia();

        }//END constructor

        public GoJuggle(Battle_DM _MyBattle, BattleDett _chiChiama)
        {
            BackgroundColor = (Color)App.Resou["BluScuro"];

            ChiChiama = _chiChiama;
            MyBattle = _MyBattle;

            Title = "GO JUGGLE";
            
            App._root.GoJuggleWin = this;
            Is_Battle = true;

            tgr_start = new TapGestureRecognizer
            {
                Command = new Command((val) => VaiAction())
            };

            Avvia();

        }//END constructor

        public void Avvia()
        {
            App._root.GoJuggleWin = this;

            functionIsStart = true;

            // The XAML controls, including bgWin and tasto_start, exist only after this call.
            InitializeComponent();

            if(MyBattle != null)
            {
                // In a battle the background is the stadium image, loaded from the remote folder
                // by name and cached for ten days.
                bgWin.Source = new UriImageSource
                {
                    Uri = new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + "stadium/full/" + MyBattle.img_stadio + ".jpg"),
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(10, 0, 0, 0)
                };
            }
            
            // Clearing first means repeated calls to Avvia leave a single recognizer, so one tap
            // fires one VaiAction.
            tasto_start.GestureRecognizers.Clear();
            tasto_start.GestureRecognizers.Add(tgr_start);
        }

        public void InizializzaDatiSessione()
        {
            // The reset is posted to the main thread, so the fields change when that queue runs,
            // not at the moment of the call.
            Device.BeginInvokeOnMainThread(() => {
                IsJuggleListening = false;
                Local_CountSessionJuggle = -1;
                CountSessionJuggle = -1;
                Conta_Calorie = 0;

                StartAtSessionJuggle = -1;
                pre_JuggleByteArr = new byte[] { };

                Conta_volte_uguale = 0;
            });
        }

        public void CambiaTasto(string testo_btn)
        {
            Device.BeginInvokeOnMainThread(() => {
                tasto_start.FontSize = 38F;
                tasto_start.Text = testo_btn;

                functionIsStart = true;
                // START and RESTART leave functionIsStart true so the next tap starts; only STOP
                // makes the next tap stop. RESTART uses a smaller font.
                if (testo_btn == "RESTART") { tasto_start.FontSize = 28F; }
                if (testo_btn == "STOP") { functionIsStart = false; }
            });
        }

        private async void VaiAction()
        {
            // Without a connection a tap only opens the device list.
            if (App.IsConnected)
            {
                if (functionIsStart)
                {
                    Juggla();
                }
                else
                {
                    // Listening is turned off before updates stop and the page is popped, so no
                    // packet arriving meanwhile starts the auto-stop and no session data is sent
                    // on a manual stop.
                    IsJuggleListening = false;

                    await App._root.MyFermaUpdateAsync();
                    App._root.GoJuggleWin = null;

                    functionIsStart = true;
                    InizializzaDatiSessione();
                    CambiaTasto("START");

                    // A manual stop leaves the page without uploading; only the automatic stop
                    // sends data.
                    await Navigation.PopAsync();
                }
            }
            else
            {
                await App.OpenModalDeviceModalList();
            }
        }

        private async void Juggla()
        {
            // The start control is hidden and disabled while the device is set up, so it cannot be
            // tapped again meanwhile.
            ShowWaiting();
            InizializzaDatiSessione();

            var action_juggle = "F1 0A D1"; // JUGGLE!
            // The juggle action is sent to the device first, then the update stream that feeds
            // LeggiDatiDaBLE is started.
            await App._root.SettaBLE_action(action_juggle);
            await App._root.MyAvviaUpdateAsync();

            CambiaTasto("STOP");

            IsJuggleListening = true;

            HideWaiting();
        }

        private async void StoppaJuggle()
        {
            ShowWaiting();

            // Listening ends before the await, so packets that still arrive while updates stop
            // cannot start this a second time.
            IsJuggleListening = false;

            await App._root.MyFermaUpdateAsync();

            if (Is_Battle)
            {
                // Battle path: upload, hand the final count to the caller, then pop the page; the
                // start control stays hidden.
                await SendSessionBattleData();

                ChiChiama.UpdateJuggleFatti(CountSessionJuggle);
                Device.BeginInvokeOnMainThread(() => { Navigation.PopAsync(); });
            }
            else
            {
                await SendSessionData();

                // Free-play path: upload totals, then show RESTART and re-enable the control.
                CambiaTasto("RESTART");
                HideWaiting();
            }
        }

        private void ShowWaiting()
        {
            Device.BeginInvokeOnMainThread(() => {
                // 1. START!
                StartBTN_cnt.IsVisible = false;
                StartBTN_cnt.IsEnabled = false;
            });
        }

        private void HideWaiting()
        {
            Device.BeginInvokeOnMainThread(() => {
                // 1. START!
                StartBTN_cnt.IsVisible = true;
                StartBTN_cnt.IsEnabled = true;
            });
        }

        public void LeggiDatiDaBLE(byte[] _bytes)
        {
            if (IsJuggleListening)
            {

                // Only a packet that differs from the last one is counted; repeats only raise
                // Conta_volte_uguale.
                if (!_bytes.SequenceEqual(pre_JuggleByteArr))
                {
                    ContaJuggle(_bytes);
                    pre_JuggleByteArr = _bytes;

                    Conta_volte_uguale = 0;
                }
                else
                {
                    Conta_volte_uguale++;
                }

                // Example: after a count of 5, four identical packets in a row raise the counter
                // to 4 and stop the session. While the count is still 0 or -1, repeats never stop
                // it.
                if (Conta_volte_uguale > 3 && Local_CountSessionJuggle > 0)
                {
                    // StoppaJuggle is not awaited. It clears IsJuggleListening at once, so later
                    // packets skip this block.
                    StoppaJuggle();
                }
            }
        }

        public void ContaJuggle(byte[] bytes)
        {
            // The count is the plain sum of bytes 10 to 13, so it ranges from 0 to 1020; packets
            // shorter than 14 bytes make the indexing throw.
            int current_count_juggle = bytes[10] + bytes[11] + bytes[12] + bytes[13];

            // Example: the first packet sums to 12, so the baseline is 12 and the local count 0; a
            // later packet summing to 15 gives 3.
            if (StartAtSessionJuggle == -1) { StartAtSessionJuggle = current_count_juggle; }

            Local_CountSessionJuggle = current_count_juggle - StartAtSessionJuggle;

            // Only increases are shown, so a smaller difference never lowers the displayed count.
            if (Local_CountSessionJuggle > CountSessionJuggle)
            {
                CountSessionJuggle = Local_CountSessionJuggle;
                Setta_juggle_count(CountSessionJuggle);
            }

        }

        public void Setta_juggle_count(int _contaJuggle)
        {
            // A calorie is added each time a new, positive, even count is shown. Counts 1, 2, 3, 4
            // give 2 calories, while a jump from 1 to 3 adds none.
            if (_contaJuggle > 0 && _contaJuggle % 2 == 0) { Conta_Calorie++; }

            Device.BeginInvokeOnMainThread(() => {
                // Single digits get a leading zero, so 7 shows as "07".
                juggle_count.Text = (_contaJuggle < 10 ? "0" : "") + _contaJuggle;
                calories_count.Text = "CALORIES: " + (Conta_Calorie < 10 ? "0" : "") + Conta_Calorie;
            });
        }

        public async void ConnessionePersa()
        {
            // Counters are reset and the display zeroed before updates are stopped and the alert
            // is shown on the current tab page.
            InizializzaDatiSessione();

            Device.BeginInvokeOnMainThread(() => {
                juggle_count.Text = "00";
                calories_count.Text = "CALORIES: 00";
            });

            await App._root.MyFermaUpdateAsync();

            Device.BeginInvokeOnMainThread(() => {
                App.RefMainTabGroup.CurrentPage.DisplayAlert("Error", "Connection lost...", "OK");
            });
        }

        public async void CheckIsConnet()
        {
            if(!App.IsConnected)
                await App.OpenModalDeviceModalList();
        }

        public async Task SendSessionBattleData()
        {
            // The request carries the user ID, token, battle ID and the highest count reached.
            UpBattle_in_DM reqBattle = new UpBattle_in_DM
            {
                ID = App.LocalUserID,
                user_activation_key = App.LocalUserToken,
                battle_ID = MyBattle.ID,
                up_session_juggle = CountSessionJuggle
            };

            ChiamateREST chiamateREST = new ChiamateREST();
            Battles_out_DM juggle_battle_res = await chiamateREST.SendBattleJuggle(reqBattle);

            // On 200 the response is saved as the local battles file and AllBattles is replaced
            // with its records; any other code changes nothing.
            if (juggle_battle_res.resCode == 200)
            {
                string jSonString = JsonConvert.SerializeObject(juggle_battle_res);

                if (jSonString != string.Empty)
                {
                    await App._root.fileService.SaveTextAsync(App._root.LocalBattlesData, jSonString);
                    App._root.AllBattles.Clear();
                    foreach (var row in juggle_battle_res.records)
                    {
                        App._root.AllBattles.Add(row);
                    }
                }
            }
        }

        public async Task SendSessionData()
        {

            Update_Juggle_In reqJuggle = new Update_Juggle_In
            {
                ID = App.LocalUserID,
                up_session_juggle = CountSessionJuggle
            };

            ChiamateREST chiamateREST = new ChiamateREST();
            var juggle_res = await chiamateREST.UpdateJuggle(reqJuggle);

            // On 200 the returned total, last session and record are copied into the local user,
            // saved to local JSON and shown on the user page.
            if (juggle_res.resCode == 200)
            {
                App.local_userObj.juggle_total = juggle_res.juggle_total;
                App.local_userObj.juggle_last_session = juggle_res.juggle_last_session;
                App.local_userObj.juggle_record = juggle_res.juggle_record;

                await App._root.SaveUserInJsonLocale();
                App._root.UserWin.UpdateValoriUtente();
            }
        }

    }//END contentPage
}//END namespcase
