/*
 * Lets the logged-in user pick a team and take a new profile photo, then sends both to the server.
 * The constructor fills the team picker from App.local_userObj.appTeams, preselects the user's
 * current team and shows the stored remote photo if there is one. Tapping the image area runs
 * GetPhoto, which stores the captured bytes in photo and sets foto_scattata. OnSaveButtonClicked
 * reads those two fields and selected_teamID, which the picker handler keeps current, and passes
 * an Update_User_In to Send_segnalazione. On an OK reply, Send_segnalazione copies the returned
 * values into the local user, saves it and closes the modal.
 */
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MitaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserUploadProfilePhoto : ContentPage
    {
        /// <summary>
        /// Maps each team name shown in the picker back to its ID. Because names are keys, two
        /// teams with the same name would make Add throw in the constructor.
        /// </summary>
        Dictionary<string, int> TeamInApp = new Dictionary<string, int>();
        /// <summary>
        /// Bytes of the last fully read capture. It is null until a capture succeeds or after
        /// RimuoviImgCaricata.
        /// </summary>
        byte[] photo;
        public int selected_teamID;
        public int selected_team_index;
        /// <summary>
        /// Set to true only after a complete read in GetPhoto. Save sends base64 only while it is
        /// true.
        /// </summary>
        private volatile bool foto_scattata;

        public UserUploadProfilePhoto()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.Android)
            {
                BackgroundImage = "bg_pages";
            }

            // legge le squadre dell'app per mettere il valore della squadra che appartiene l'utente come selezionata
            int i = 0;
            foreach (var t in App.local_userObj.appTeams)
            {
                TeamInApp.Add(t.team_name, t.ID);
                // If no team matches p_team, selected_team_index keeps its default of 0, so the
                // first team is preselected.
                if (t.ID == App.local_userObj.p_team) { selected_team_index = i; }
                i++;
            }

            // popolo il picker con le squadre dell app
            foreach (var x in TeamInApp.Keys)
            {
                TeamPicker.Items.Add(x);
            }
            // The handler is attached before SelectedIndex is assigned below. That assignment
            // moves the index off -1, so it fires the handler and initialises selected_teamID.
            TeamPicker.SelectedIndexChanged += (sender, args) => {
                if (TeamPicker.SelectedIndex == -1)
                {
                    // An index of -1 means nothing is chosen. Save treats 0 as "leave the team
                    // unchanged".
                    selected_teamID = 0;
                }
                else
                {
                    var selected_team_name = TeamPicker.Items[TeamPicker.SelectedIndex];
                    int team_in_app_id = TeamInApp[selected_team_name];
                    selected_teamID = team_in_app_id;
                }
            };
            TeamPicker.SelectedIndex = selected_team_index;

            var x_btn_Tap = new TapGestureRecognizer()
            {
                Command = new Command((val) =>
                {
                    App.XcloseOnTap();
                })
            };
            x_back_btn.GestureRecognizers.Add(x_btn_Tap);


            var camera_tap = new TapGestureRecognizer()
            {
                Command = new Command((val) =>
                {
                    OnTakeFotoButtonClicked();
                })
            };
            Imgs_cnt.GestureRecognizers.Add(camera_tap);



            string img_path_profile = App.local_userObj.image_path;
            if (!String.IsNullOrEmpty(img_path_profile))
            {
                // The full image URL is the Constants protocol, host and folder parts joined with
                // the stored file name.
                IMG_da_fotocamera.Source = ImageSource.FromUri(new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + Constants.RemoteImageFolderUserCircle + img_path_profile));

                add_picture_cnt.IsVisible = false;
                IMG_da_fotocamera_cnt.IsVisible = true;
            }
            else
            {
                add_picture_cnt.IsVisible = true;
                IMG_da_fotocamera_cnt.IsVisible = false;
            }
               
            
        }

        /// <summary>
        /// Returns the page to the no-photo state, so Save will not send an image.
        /// </summary>
        private void RimuoviImgCaricata()
        {
            photo = null;
            this.foto_scattata = false;
            add_picture_cnt.IsVisible = true;
            IMG_da_fotocamera_cnt.IsVisible = false;
        }
        private async Task GetPhoto()
        {
            try
            {
                // Initialize must finish before the availability checks below are meaningful.
                await CrossMedia.Current.Initialize();

                // Without a usable camera the method returns silently, and any earlier photo stays
                // selected.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    return;
                }

                // Uses the front camera and scales the longest side down to at most 640 pixels at
                // quality 80.
                StoreCameraMediaOptions m_options = new StoreCameraMediaOptions { CompressionQuality = 80, PhotoSize = PhotoSize.Custom, MaxWidthHeight = 640, DefaultCamera = CameraDevice.Front, SaveMetaData = true };

                try
                {

                    MediaFile file = await CrossMedia.Current.TakePhotoAsync(m_options);

                    // A null file means the camera was closed without taking a shot.
                    if (file == null)
                    {
                        return;
                    }
                    using (Stream stream = file.GetStream())
                    {
                        // A single ReadAsync fills a buffer sized to the whole stream. A short
                        // read discards the capture: for example, a Length of 50000 with 40000
                        // bytes read returns early and keeps the previous photo.
                        byte[] buff = new byte[stream.Length];
                        int read_bytes = await stream.ReadAsync(buff, 0, (int)stream.Length);

                        if (read_bytes == 0 || read_bytes < stream.Length)
                        {
                            stream.Dispose();
                            file.Dispose();
                            return;
                        }
                        stream.Dispose();
                        file.Dispose();

                        this.photo = buff;
                        // The factory builds a new MemoryStream each time the image loads, because
                        // a consumed stream cannot be read again.
                        IMG_da_fotocamera.Source = ImageSource.FromStream(() =>
                        {
                            return new MemoryStream(this.photo);
                        });

                        IMG_da_fotocamera_cnt.IsVisible = true;
                        add_picture_cnt.IsVisible = false;
                        foto_scattata = true;
                    }
                    
                }
                catch (Exception)
                {
                    // mimo il caso in cui si chiude il bottone della fotocamera senza aver scattato neanche una foto
                }
            }
            catch (Exception)
            {
                // mimo il caso in cui si chiude il bottone della fotocamera senza aver scattato neanche una foto
            }
        }
        


        public async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            // disabilito il tasto di invio per evitare che venga premuto più volte
            disableInviaButton();

            bool has_errors = false;
            messageLabel.Text = " ";


            // Update into DB
            Update_User_In updateDati = new Update_User_In();
            updateDati.ID = App.LocalUserID;
            updateDati.t_shirt_ID = App.local_userObj.t_shirt_ID;

            // With no team chosen and no new photo there is nothing to update, so the modal closes
            // without a request.
            if (selected_teamID <= 0 && !foto_scattata)
            {
                await App.CloseModal();
                return;
            }

            // When selected_teamID is 0, p_team keeps the default value of Update_User_In.
            if (selected_teamID != 0) { 
                updateDati.p_team = selected_teamID;
            }
            
            // The photo is sent only when it came from a successful capture in this page.
            if (foto_scattata && photo != null && photo.Length > 0)
            {
                updateDati.base64 = Convert.ToBase64String(photo);

            }


            if (!has_errors)
            {
                messageLabel.Text = "Loading...";
                // The request is only sent while a connection is reported; without one, Save
                // is enabled again for a retry.
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    await Send_segnalazione(updateDati);
                }
                else
                {
                    messageLabel.Text = "No internet connection";
                    enableInviaButton();
                }
            }
            else
            {
                // se ha dei dati che ancora non sono validi rimetto abilitato il bottone
                enableInviaButton();
            }
        }

        /// <summary>
        /// Sends the update and handles the reply. Failures leave the modal open and re-enable
        /// Save.
        /// </summary>
        public async Task Send_segnalazione(Update_User_In updateDati)
        {
            ChiamateREST ch = new ChiamateREST();
            Update_User_out_DM resProfilo = await ch.UpdateProfile(updateDati);
            // Only an HTTP 200 result code counts as success.
            if (resProfilo.resCode == (int)HttpStatusCode.OK)
            {
                // salvo localmente il path dell'immagine perchè dopo deve caricare quella
                App.local_userObj.image_path = resProfilo.image_path;
                // The team fields come from the server response, not from the picker selection.
                App.local_userObj.p_team = resProfilo.p_team;
                App.local_userObj.team = resProfilo.team;

                // aggiorno il local user loggato
                await App._root.SaveUserInJsonLocale();
                // ricarico i dati dell'utente
                App._root.UserWin.UpdateValoriUtente();

                // The modal closes only after the local user has been saved and the user view
                // refreshed.
                await App.CloseModal();
            }
            else
            {
                // Shows the server's message and lets the user retry.
                messageLabel.Text = resProfilo.resMess;
                enableInviaButton();
            }
        }


        private void disableInviaButton()
        {
            this.SaveButton.IsEnabled = false;
            this.SaveButton.Opacity = 0.8;
        }
        private void enableInviaButton()
        {
            this.SaveButton.IsEnabled = true;
            this.SaveButton.Opacity = 1;
        }

        /// <summary>
        /// An async void wrapper lets the tap command start GetPhoto. GetPhoto catches its own
        /// exceptions.
        /// </summary>
        private async void OnTakeFotoButtonClicked()
        {
            await GetPhoto();
        }
    }
}
