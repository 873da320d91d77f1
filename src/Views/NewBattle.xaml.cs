/*
 * Code-behind for a page that sets up a new battle. The constructor fills the player's header and
 * stacks one hidden image per stadium in a single grid cell. ShowCurrent and ScrorriGallery then
 * run that stack as a wrap-around carousel that fades in one image at a time. Friends picked
 * through a modal come back through AddAmicoToBattle and gather in UpAmici. Sending posts the
 * stadium, royal flag and opponents, then refreshes the calling list page and pops back to it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MitaTo.Views
{
    public partial class NewBattle : ContentPage
    {
        /// <summary>
        /// Chooses which caller type is refreshed after sending and whether more than one friend
        /// may be added.
        /// </summary>
        bool BoolRoyal;
        /// <summary>
        /// Calling list page, cast back to its concrete battle list type after a successful send so
        /// it can reload.
        /// </summary>
        private readonly ContentPage ChiChiama;
        /// <summary>
        /// After the constructor this holds the last stadium index, not the count: three stadiums
        /// give 2, none gives -1.
        /// </summary>
        int contaStadi;
        /// <summary>
        /// Zero-based position of the stadium now shown, kept between 0 and contaStadi by
        /// ScrorriGallery.
        /// </summary>
        int id_stadium;
        public List<Image> StadiInPage;
        /// <summary>
        /// Integer copy of BoolRoyal, the form the request object takes.
        /// </summary>
        int is_royal;
        /// <summary>
        /// Opponents sent with the battle, one entry per friend.
        /// </summary>
        public List<Battle_users_DM> UpAmici;
        public NewBattle(bool _is_royal, ContentPage _chi_chiama)
        {
            BoolRoyal = _is_royal;
            is_royal = BoolRoyal ? 1 : 0;
            InitializeComponent();
            ChiChiama = _chi_chiama;
            Title = "NEW BATTLE";
            NavigationPage.SetBackButtonTitle(this, "");
            StadiInPage = new List<Image>();
            UpAmici = new List<Battle_users_DM>();
            contaStadi = 0;
            id_stadium = 0;
            // All control updates are queued on the main thread, so they run after the constructor
            // returns.
            Device.BeginInvokeOnMainThread(() => {
                if (!string.IsNullOrEmpty(App.local_userObj.image_path))
                {
                    my_avatar.Source = ImageSource.FromUri(new Uri(Constants.WebUrlProtocol + Constants.WebUrl +
                                                                      Constants.RemoteImageFolder +
                                                                      Constants.RemoteImageFolderUserCircle +
                                                                      App.local_userObj.image_path));
                }
                else
                {
                    my_avatar.Source = "user";
                }

                if (!string.IsNullOrEmpty(App.local_userObj.user_nicename))
                {
                    my_user_nicename.Text = App.local_userObj.user_nicename;
                }
                else
                {
                    my_user_nicename.Text = "";
                }

                if (!string.IsNullOrEmpty(App.local_userObj.team))
                {
                    my_team.Text = App.local_userObj.team.ToUpper();
                }
                else
                {
                    my_team.Text = "";
                }

                if (App.local_userObj.appStadiums != null)
                {
                    stadi_gallery_cnt.HeightRequest = App.ScreenWidth * 0.482;
                    stadi_cnt.HeightRequest = App.ScreenWidth * 0.482;

                    contaStadi = 0;
                    foreach (var _myAppStadium in App.local_userObj.appStadiums)
                    {
                        // Each image starts hidden and transparent, and its StyleId carries its
                        // index so ShowCurrent can find it.
                        StadiInPage.Add(new Image
                        {
                            AutomationId = "image_" + contaStadi,
                            ClassId = "carousel_image",
                            StyleId = "ID_image_" + contaStadi,
                            WidthRequest = App.ScreenWidth,
                            HeightRequest = (int) (App.ScreenWidth * 0.482),
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            HorizontalOptions = LayoutOptions.Start,
                            Source = new UriImageSource
                            {
                                Uri = new Uri(Constants.WebUrlProtocol + Constants.WebUrl +
                                              Constants.RemoteImageFolder + "stadium/rett/" +
                                              _myAppStadium.image_path +
                                              ".jpg"),
                                CachingEnabled = true,
                                CacheValidity = TimeSpan.FromDays(5)
                            },
                            IsVisible = false,
                            Opacity = 0
                        });
                        // Every image goes into the same cell (0,0), so they overlap and only
                        // visibility decides which one is seen.
                        stadi_cnt.Children.Add(StadiInPage[contaStadi], 0, 0);
                        contaStadi++;
                    }

                    // Turns the count into the last valid index used by ScrorriGallery's
                    // wrap-around.
                    contaStadi--;
                    // A positive last index means at least two stadiums, so the arrows get tap
                    // handlers; with one or none they are hidden.
                    if (contaStadi > 0)
                    {
                        var TgrPrev = new TapGestureRecognizer
                        {
                            Command = new Command(val => { ScrorriGallery(false); })
                        };
                        prev_img.GestureRecognizers.Add(TgrPrev);


                        var TgrNext = new TapGestureRecognizer
                        {
                            Command = new Command(val => { ScrorriGallery(true); })
                        };
                        next_img.GestureRecognizers.Add(TgrNext);
                    }
                    else
                    {
                        prev_img.IsVisible = false;
                        next_img.IsVisible = false;
                    }

                    ShowCurrent(stadi_cnt, id_stadium);
                }
            });
        }

        private void HideControlli()
        {
            //-----------CONTROLLO!!!
            prev_img.IsVisible = false;
            next_img.IsVisible = false;
            //-----------CONTROLLO!!!
        }

        private void ShowControlli()
        {
            //-----------CONTROLLO!!!
            prev_img.IsVisible = true;
            next_img.IsVisible = true;
            //-----------CONTROLLO!!!
        }

        /// <summary>
        /// Hides every carousel image and the arrows, then fades in only the image whose StyleId
        /// ends in _selID. It is async void, so callers continue before the 800 ms fade ends.
        /// </summary>
        private async void ShowCurrent(Grid _Gallery_Container, int _selID)
        {
            Image tempImg = null;
            // Hidden arrows take no taps, so a new scroll cannot begin while this fade is running.
            HideControlli();
            foreach (var child in _Gallery_Container.Children)
                if (child.ClassId == "carousel_image")
                {
                    var tmpImg = child as Image;
                    tmpImg.IsVisible = false;
                    tmpImg.Opacity = 0;
                    if (tmpImg.StyleId == "ID_image_" + _selID)
                    {
                        tempImg = tmpImg;
                    }
                }

            // No match leaves every image hidden, for example when there are no stadiums.
            if (tempImg != null)
            {
                tempImg.IsVisible = true;
                await tempImg.FadeTo(1, 800, Easing.Linear);
            }

            // The arrows come back only when there is more than one stadium to scroll through,
            // as the constructor decided.
            if (contaStadi > 0) { ShowControlli(); }
        }

        /// <summary>
        /// Moves the index one step with wrap-around: with contaStadi 2, forward from 2 goes to 0
        /// and back from 0 goes to 2.
        /// </summary>
        private void ScrorriGallery(bool is_avanti)
        {
            if (is_avanti)
            {
                if (id_stadium < contaStadi)
                {
                    id_stadium++;
                }
                else
                {
                    id_stadium = 0;
                }
            }
            else
            {
                if (id_stadium > 0)
                {
                    id_stadium--;
                }
                else
                {
                    id_stadium = contaStadi;
                }
            }

            ShowCurrent(stadi_cnt, id_stadium);
        }

        private async void AddFriends_Click(object sender, EventArgs e)
        {
            // The modal gets this page so it can hand the picked friend back through
            // AddAmicoToBattle.
            var addFriendModal = new NewBattleAddFriendModal(this);
            await Navigation.PushModalAsync(addFriendModal);
        }

        private async void OnSendButtonClicked(object sender, EventArgs e)
        {
            var btDM = new NewBattle_in_DM();
            btDM.ID = App.LocalUserID;
            btDM.user_activation_key = App.LocalUserToken;
            // Sends the gallery position plus one, so the first image is sent as 1.
            btDM.id_stadium = (id_stadium+1);
            btDM.is_royal = is_royal;
            btDM.opponent_list = UpAmici;

            var chiamateRest = new ChiamateREST();
            var battlesOut = await chiamateRest.NewBattle(btDM);
            // Only a 200 result refreshes the caller and leaves the page; any other code keeps the
            // user here with the data unchanged.
            if (battlesOut.resCode == 200)
            {
                //Aggiornare il "ChiChiama" col new item

                if (BoolRoyal)
                {
                    var listaRoyal = ChiChiama as JugglesRoyalBattle;
                    await listaRoyal.RefreshData();
                }
                else
                {
                    var listaSingle = ChiChiama as JugglesSingleBattle;
                    await listaSingle.RefreshData();
                }

                // Pops only after the list has been reloaded, so the previous page already shows
                // the new battle.
                await Navigation.PopAsync();
            }
        }


        /// <summary>
        /// Adds the chosen friend as a pending opponent with zero juggles, redraws the opponent
        /// list, enables sending and closes the modal.
        /// </summary>
        public async void AddAmicoToBattle(friends_DM FriendSel)
        {
            var nuovoUtente = new Battle_users_DM();
            nuovoUtente.id_user = FriendSel.ID;
            nuovoUtente.num_juggle = 0;
            nuovoUtente.is_pending = true;
            nuovoUtente.user_nicename = FriendSel.user_nicename;

            // Each call builds a new object, so an existing entry is matched by the friend's id_user;
            // the same friend is added only once.
            if (!UpAmici.Exists(u => u.id_user == nuovoUtente.id_user)) UpAmici.Add(nuovoUtente);

            // A non-royal battle takes a single opponent, so the add button is hidden after the
            // first pick.
            if (!BoolRoyal)
            {
                AddFriends.IsVisible = false;
                AddFriends.IsEnabled = false;
            }

            // The list is rebuilt from all of UpAmici rather than appended, so the rows always
            // match the list.
            friends_cnt.Children.Clear();
            foreach (var _Amico in UpAmici)
            {
                var l = new ViewsPart.FriendsListSimpleRow(true);
                l.BindingContext = _Amico;
                friends_cnt.Children.Add(l);
            }

            // Sending becomes possible only once at least one opponent has been added.
            invia_btn.IsEnabled = true;
            invia_btn.IsVisible = true;

            await App.CloseModal();
        }
    }
}
