/*
 * Home page for the signed-in user that fills its labels and images from the shared App state and
 * opens modal pages when parts of it are tapped. The constructor registers the page on App._root
 * and wires tap gestures, while UpdateValoriUtente and UpdateBatteryVal refresh the controls on
 * the main thread. Device name, battery icon, avatar, shirt, scores and a top-five friends list
 * all come from App.IsConnected, App.ConnectedDevice, App.local_userObj and App._root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MitaTo.ViewsPart;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MitaTo.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class UserHome : ContentPage
    {
        public UserHome ()
        {
            // Stores this instance on the shared root so other code can reach the page and call
            // its update methods.
            App._root.UserWin = this;
            InitializeComponent ();


                // One recognizer is shared by the name container and the avatar, so tapping either
                // one opens the photo upload page.
                TapGestureRecognizer profphotoUser = new TapGestureRecognizer
                {
                    Command = new Command((val) => {
                        OnPhotoProfiloButtonClicked();
                    })
                };
                // Clearing first leaves exactly one tap handler on each view.
                nomi_cnt.GestureRecognizers.Clear();
                nomi_cnt.GestureRecognizers.Add(profphotoUser);

                my_avatar.GestureRecognizers.Clear();
                my_avatar.GestureRecognizers.Add(profphotoUser);


                TapGestureRecognizer magliaProfile = new TapGestureRecognizer
                {
                    Command = new Command((val) => {
                        OnMagliaProfiloButtonClicked();
                    })
                };
                my_maglia.GestureRecognizers.Clear();
                my_maglia.GestureRecognizers.Add(magliaProfile);




            // Tapping the device area opens the device list modal through App.
            TapGestureRecognizer deviceModal = new TapGestureRecognizer
            {
                Command = new Command((val) => {
                    ApriDeviceModalClicked();
                })
            };
            device_grid.GestureRecognizers.Clear();
            device_grid.GestureRecognizers.Add(deviceModal);
        }

        async void ApriDeviceModalClicked()
        {
            await App.OpenModalDeviceModalList();
        }

        async void OnLogoutButtonClicked(object sender, EventArgs e)
        {
            await App._root.LogoutFunction();
        }

        async void OnPhotoProfiloButtonClicked()
        {
            UserUploadProfilePhoto userUpload = new UserUploadProfilePhoto();
            await Navigation.PushModalAsync(userUpload);
        }

        async void OnMagliaProfiloButtonClicked()
        {
            UserCambiaMagliaProfile userCambiaProfile = new UserCambiaMagliaProfile();
            await Navigation.PushModalAsync(userCambiaProfile);
        }


        /*aggiorna valore della batteria*/
        public async void UpdateBatteryVal() {
            // The UI changes are queued on the main thread, so they can be applied after the
            // method has moved on to the awaited call below.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (App.IsConnected)
                {
                    // The image name comes from the battery status, so a status of 3 gives the
                    // resource name "battery_3".
                    battery_img.Source = "battery_" + App._root._BatteryStatus.ToString();
                    device_battery_cnt.IsVisible = true;
                }
                else {
                    battery_img.Source = "";
                    device_battery_cnt.IsVisible = false;
                }
                    
                

            });
            // This is awaited without waiting for the queued UI block, so the two may run in
            // either order.
            await App._root.MyFermaUpdateAsync();
        }


        public void UpdateValoriUtente()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                /*device preconnesso*/
                if (App.IsConnected)
                {
                    // ToUpper is called on ConnectedDevice.Name here, so when IsConnected is true
                    // that device and its name must not be null.
                    device_name.Text = App.ConnectedDevice.Name.ToUpper();
                    battery_img.Source = "battery_" + App._root._BatteryStatus.ToString();
                    device_battery_cnt.IsVisible = true;
                }
                else
                {
                    device_name.Text = "NOT CONNECTED";
                    battery_img.Source = "";
                    device_battery_cnt.IsVisible = false;
                }

                /*nomi e squadre sotto la foto profilo*/
                if(!String.IsNullOrEmpty(App.local_userObj.image_path))
                {
                    // The URL is a plain concatenation with no separators added, so the constants
                    // and image_path must carry their own slashes.
                    my_avatar.Source = ImageSource.FromUri(new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + Constants.RemoteImageFolderUserCircle + App.local_userObj.image_path));
                }
                else
                {
                    my_avatar.Source = "user";/*aggiungi il default photo*/
                }
                

                /*user nicename*/
                if(!String.IsNullOrEmpty(App.local_userObj.user_nicename))
                {
                    my_user_nicename.Text = App.local_userObj.user_nicename;
                }
                else
                {
                    my_user_nicename.Text = "";
                }

                /*team*/
                if (!String.IsNullOrEmpty(App.local_userObj.team))
                {
                    my_team.Text = App.local_userObj.team.ToUpper();
                }
                else
                {
                    my_team.Text = "";
                }

                /*t_shirt_path*/
                String _remoteNameT_shirt = "maglietta_01.png";/*default*/
                if (!String.IsNullOrEmpty(App.local_userObj.t_shirt_path))
                {
                    _remoteNameT_shirt = App.local_userObj.t_shirt_path;
                }
                // Caching is turned off, so the shirt image is downloaded again on every refresh
                // and a changed shirt shows up.
                my_maglia.Source = new UriImageSource { Uri = new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + "magliette/" + (_remoteNameT_shirt ?? "")), CachingEnabled = false };

                /*last juggle session*/
                
                if(App.local_userObj.juggle_last_session > 0)
                {
                    // When the value is zero or less, the label keeps whatever text it already
                    // had.
                    last_session_txt.Text = App.local_userObj.juggle_last_session.ToString().ToUpper();
                    last_session_txt.HorizontalTextAlignment = TextAlignment.Center;
                }
                if (App.local_userObj.juggle_record > 0)
                {
                    record_session_txt.Text = App.local_userObj.juggle_record.ToString().ToUpper();
                    record_session_txt.HorizontalTextAlignment = TextAlignment.Center;
                }
                
                /*amici*/
                friends_cnt.Children.Clear();
                // Each friend is copied into a Battle_users_DM with is_pending set to false, so
                // the shared row view can bind to it.
                List<Battle_users_DM> _tempListaBT = new List<Battle_users_DM>();
                foreach (friends_DM oFriend in App._root.AllFriends)
                {
                    Battle_users_DM oBattle = new Battle_users_DM
                    {
                        id_user = oFriend.ID,
                        user_nicename = oFriend.user_nicename,
                        num_juggle = oFriend.juggle_record,
                        is_pending = false
                    };
                    _tempListaBT.Add(oBattle);
                }
                
                // Sorting ascending and then reversing gives a descending order by record, so
                // records 3, 10 and 7 become 10, 7, 3.
                List<Battle_users_DM> _tempListaBTSorted = _tempListaBT.OrderBy(o => o.num_juggle).ToList();
                _tempListaBTSorted.Reverse();
                int _tempcount = 0;
                foreach (Battle_users_DM oBattle in _tempListaBTSorted)
                {
                    // Only the first five friends in that order get a row, and the rest of the
                    // list is passed over.
                    if (_tempcount < 5)
                    {
                        FriendsListSimpleRow itemFriendSimpleRow = new FriendsListSimpleRow
                        {
                            BindingContext = oBattle
                        };
                        friends_cnt.Children.Add(itemFriendSimpleRow);
                        _tempcount++;
                    }
                }
            });
        }


    }
}
