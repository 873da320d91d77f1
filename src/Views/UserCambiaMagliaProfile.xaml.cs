/*
 * Shows the jerseys in App.local_userObj.appTshirt as a tap-through carousel and saves the chosen
 * one to the user's profile. The constructor stacks one remote image per jersey in a single grid
 * cell and wires the arrow taps to ScrorriGallery. ScrorriGallery moves a zero-based index with
 * wraparound and calls ShowCurrent to fade that image in. On save, the index becomes a one-based
 * ID again and is sent through ChiamateREST.UpdateProfile. On a 200 reply, the local user object
 * is updated and persisted, and the modal is closed. All these methods share selected_t_shirt_ID
 * and contaMaglie.
 */
using Plugin.Connectivity;

namespace MitaTo.Views
{
    using System;
    using MitaTo;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.Collections.Generic;

    [XamlCompilation(XamlCompilationOptions.Compile)]
	
	public partial class UserCambiaMagliaProfile : ContentPage
	{
        /// <summary>
        /// Zero-based index of the shown jersey, matching both the position in appTshirt and the
        /// suffix of each image's StyleId; the saved ID is this value plus one.
        /// </summary>
        int selected_t_shirt_ID;

        /// <summary>
        /// After the constructor, this holds the last index, not the count: 2 for three jerseys, 0
        /// for one, -1 for an empty list.
        /// </summary>
        int contaMaglie=0;
        public List<Image> MaglieInPage;
        public UserCambiaMagliaProfile()
        {
            // Converts the stored one-based ID to an index, e.g. t_shirt_ID 3 gives index 2, which
            // ShowCurrent matches to StyleId "ID_image_2".
            selected_t_shirt_ID = App.local_userObj.t_shirt_ID - 1;

            InitializeComponent();

            var _back_button_click = new TapGestureRecognizer
            {
                Command = new Command((val) =>
                {
                    App.XcloseOnTap();
                })
            };

            // Clearing first leaves this tap handler as the only recognizer on the back button.
            x_back_btn.GestureRecognizers.Clear();
            x_back_btn.GestureRecognizers.Add(_back_button_click);

            MaglieInPage = new List<Image>();
            contaMaglie = 0;

            //Parte immagini maglie
            if (App.local_userObj.appTshirt != null)
            { 
                magliette_gallery_cnt.HeightRequest = App.ScreenWidth - 60;
                magliette_cnt.HeightRequest = App.ScreenWidth - 60;

                contaMaglie = 0;
                foreach (MyAppTshirt m in App.local_userObj.appTshirt)
                {
                    // Caching is disabled, so each image is fetched again from the remote
                    // "magliette/" folder rather than from a cache.
                    MaglieInPage.Add(new Image()
                    {
                        AutomationId = "image_" + contaMaglie,
                        ClassId = "carousel_image",
                        StyleId = "ID_image_" + contaMaglie,
                        WidthRequest = App.ScreenWidth,
                        HeightRequest = App.ScreenWidth - 60,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        HorizontalOptions = LayoutOptions.Start,
                        Source = new UriImageSource()
                        {
                            Uri = new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + "magliette/" + m.image_path),
                            CachingEnabled = false
                        },
                        IsVisible = (contaMaglie == selected_t_shirt_ID - 1),
                        Opacity = (contaMaglie == selected_t_shirt_ID - 1) ? 1 : 0
                    });
                    // Every image goes into cell (0,0), so they overlap and the carousel works by
                    // changing which one is visible.
                    magliette_cnt.Children.Add(MaglieInPage[contaMaglie], 0, 0);

                    contaMaglie++;
                }

                // Turns the count into the last index, the bound ScrorriGallery wraps on.
                contaMaglie--;

                // Arrows are wired only with at least two jerseys; with one or none, they are
                // hidden.
                if (contaMaglie > 0)
                {
                    var _prev_img = new TapGestureRecognizer
                    {
                        Command = new Command((val) =>
                        {
                            ScrorriGallery(false);
                        })
                    };
                    prev_img.GestureRecognizers.Add(_prev_img);

                    var _next_img = new TapGestureRecognizer
                    {
                        Command = new Command((val) =>
                        {
                            ScrorriGallery(true);
                        })
                    };
                    next_img.GestureRecognizers.Add(_next_img);
                }
                else
                {
                    prev_img.IsVisible = false;
                    next_img.IsVisible = false;
                }
                // Resets the visibility set in the loop: only the image at the selected index is
                // shown, and it fades in.
                ShowCurrent(magliette_cnt, selected_t_shirt_ID);
            }
        }
        #region " Carousel "

        private void HideControlli()
        {
            prev_img.IsVisible = false;
            next_img.IsVisible = false;
        }

        private void ShowControlli()
        {
            prev_img.IsVisible = true;
            next_img.IsVisible = true;
        }

        /// <summary>
        /// async void, so callers return before the fade ends; the index has already changed by
        /// then.
        /// </summary>
        private async void ShowCurrent(Grid _Gallery_Container, int _selID)
        {
            Image imageCorrente = null;
            // The arrows stay hidden during the 800 ms fade so another tap can't start an
            // overlapping fade. They come back after the fade ends, or at once if no image
            // matches, unless there is only one jersey or none.
            HideControlli();
            foreach (View v in _Gallery_Container.Children)
            {
                if (v.ClassId == "carousel_image")
                {
                    Image img = v as Image;
                    img.IsVisible = false;
                    img.Opacity = 0;
                    // Images are identified by StyleId, which carries their position in appTshirt.
                    if (img.StyleId == "ID_image_" + _selID)
                    {
                        imageCorrente = img;
                    }
                }
            }
            if (imageCorrente != null)
            {
                imageCorrente.IsVisible = true;
                await imageCorrente.FadeTo(1, 800, Easing.Linear);
            }
            if (contaMaglie > 0) { ShowControlli(); }

        }

        /// <summary>
        /// Wraps around at both ends: with three jerseys (contaMaglie 2), forward from 2 gives 0
        /// and back from 0 gives 2.
        /// </summary>
        private void ScrorriGallery(bool is_avanti)
        {
            if (is_avanti)
            {
                if (selected_t_shirt_ID < contaMaglie)
                {
                    selected_t_shirt_ID++;
                }
                else
                {
                    selected_t_shirt_ID = 0;
                }
            }
            else
            {
                if (selected_t_shirt_ID > 0)
                {
                    selected_t_shirt_ID--;
                }
                else
                {
                    selected_t_shirt_ID = contaMaglie;
                }
            }
            ShowCurrent(magliette_cnt, selected_t_shirt_ID);
        }

        #endregion
        public async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            disableInviaButton();
            bool has_error = false;
            messageLabel.Text = " ";

            Update_User_In updateDati = new Update_User_In
            {
                ID = App.LocalUserID,
                p_team = App.local_userObj.p_team,            
            };

            // A negative index, e.g. from a stored t_shirt_ID of 0, closes the page without
            // calling the server; the button is left disabled as the page goes away.
            if (selected_t_shirt_ID < 0) {
                await App.CloseModal();
                return;
            }

            // Maglia 
            if (selected_t_shirt_ID >= 0) {
                // Back to the one-based ID: index 2 is sent as 3.
                updateDati.t_shirt_ID = (selected_t_shirt_ID+1);
            }

            if (!has_error)
            {
                messageLabel.Text = "Loading...";

                // Offline, nothing is sent; the button is re-enabled so the user can try again.
                if (CrossConnectivity.Current.IsConnected)
                {
                    await Send_segnalazione(updateDati);
                }
                else
                {
                    messageLabel.Text = "No internet connection";
                    enableInviaButton();
                }
            }
            else {
                enableInviaButton(); 
            }
        }

        public async Task Send_segnalazione(Update_User_In updateDati)
        {
            var api = new ChiamateREST();
            Update_User_out_DM result = await api.UpdateProfile(updateDati);

            // On any code other than 200, the server message is shown and nothing local changes.
            if (result.resCode != 200)
            {
                messageLabel.Text = result.resMess;
                enableInviaButton();
            }
            else
            {
                // AGGIORNO le proprietà dell'oggetto utente locale

                App.local_userObj.t_shirt_ID = result.t_shirt_ID;
                App.local_userObj.t_shirt_path = result.t_shirt_path;

                // The local user is saved to JSON before the user window is refreshed and the
                // modal closed, so the new jersey path is stored before other views read it.
                await App._root.SaveUserInJsonLocale();

                App._root.UserWin.UpdateValoriUtente();

                await App.CloseModal();
            }
        }

        void disableInviaButton()
        {
            SaveButton.IsEnabled = false;
            // Lowered opacity marks the button as busy while a save is running.
            SaveButton.Opacity = 0.8;
        }

        void enableInviaButton()
        {
            SaveButton.IsEnabled = true;
            SaveButton.Opacity = 1;
        }
    }
}
