/*
 * Modal page that searches users by the text typed as an email and sends a friend request to the
 * row the user picks. OnSearchButtonClicked sends that text, with the local user's ID and token,
 * to SearchFriends. It then fills FriendsResult, the collection bound to list_view, leaving out
 * the local user and anyone already in App._root.AllFriends. Selecting a row calls
 * SendRichiestaAmico, which on a 200 reply shows an alert, refreshes the calling ListFriendsPage
 * and closes the modal.
 */
using MitaTo.ViewsPart;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MitaTo.Views
{
    public partial class Friends_CercaNew : ContentPage
    {
        public ObservableCollection<friends_DM> FriendsResult;
        /// <summary>
        /// Page that opened this modal; SendRichiestaAmico refreshes it after a request succeeds.
        /// </summary>
        ListFriendsPage ChiChiama;

        public Friends_CercaNew(ListFriendsPage _ChiChiama)
        {
            ChiChiama = _ChiChiama;
            FriendsResult = new ObservableCollection<friends_DM>();

            InitializeComponent();

            // Both stay hidden until a search reply decides which one to show.
            list_view.IsVisible = false;
            no_found_mess.IsVisible = false;

            //close modal button
            var close_modal_tap = new TapGestureRecognizer();
            close_modal_tap.Command = new Command((val) => App.XcloseOnTap());
            x_back_btn.GestureRecognizers.Add(close_modal_tap);

            invia_btn.IsEnabled = true;

            DataTemplate dataTemp = new DataTemplate(() =>
            {
                var cell = new ViewCell { View = new FriendsListRow(true) };
                return cell;
            });

            list_view.ItemTemplate = dataTemp;
            list_view.RowHeight = 100;
            // Rows appear as OnSearchButtonClicked adds to this collection, so ItemsSource is
            // never reassigned.
            list_view.ItemsSource = FriendsResult;

            list_view.ItemSelected += (sender, e) =>
            {
                // A null selection arrives when ItemTapped clears the selection below, and is
                // ignored.
                if (e.SelectedItem == null)
                    return;

                friends_DM _selezionato = e.SelectedItem as friends_DM;
                // Rows with ID 0 never trigger a request.
                if (_selezionato.ID == 0)
                    return;

                SendRichiestaAmico(_selezionato);
            };

            list_view.ItemTapped += (sender, e) =>
            {
                if (e.Item == null)
                    return;
                ((ListView)sender).SelectedItem = null;
            };

        }

        /// <summary>
        /// The request names the target by email, not by ID. A reply other than 200 shows nothing
        /// and leaves the modal open.
        /// </summary>
        async void SendRichiestaAmico(friends_DM _selezionato)
        {
            var inputData = new Richieste_friends_in_DM()
            {
                ID = App.LocalUserID,
                user_activation_key = App.LocalUserToken,
                user_email = _selezionato.user_email
            };


            var restSession = new ChiamateREST();
            var resp = await restSession.NewRequestFriends(inputData);

            if (resp.resCode == 200)
            {
                await this.DisplayAlert("Request Sent Successfully", "Request sent to " + resp.user_nicename, "OK");
                // The caller is refreshed before the modal closes.
                await ChiChiama.RefreshData();
                await App.CloseModal();
            }
        }

        async void OnSearchButtonClicked(object sender, EventArgs e)
        {
            FriendsResult.Clear();
            messageLabel.Text = " ";
            // The button stays disabled while the search is awaited and is re-enabled on each
            // branch below.
            invia_btn.IsEnabled = false;
            invia_btn.Opacity = 0.8;

            list_view.IsVisible = false;
            no_found_mess.IsVisible = false;

            // Only null or empty text is rejected; any other text is sent as typed.
            if (string.IsNullOrEmpty(friends_search_field.Text))
            {
                messageLabel.Text = "Invalid email address";
                invia_btn.IsEnabled = true;
                invia_btn.Opacity = 1.0;
                return;
            }


            var restSession = new ChiamateREST();
            var inputData = new Richieste_friends_in_DM()
            {
                user_email = friends_search_field.Text,
                ID = App.LocalUserID,
                user_activation_key = App.LocalUserToken
            };


            var resp = await restSession.SearchFriends(inputData);

            if (resp.resCode != 200)
            {
                messageLabel.Text = resp.resMess;
                invia_btn.IsEnabled = true;
                invia_btn.Opacity = 1.0;
                no_found_mess.IsVisible = true;
                list_view.IsVisible = false;
            }
            else
            {

                List<int> _friends_comunity = new List<int>();
                foreach (var fr in App._root.AllFriends)
                {
                    _friends_comunity.Add(fr.ID);
                }

                int totInsert = 0;

                foreach (var r in resp.records)
                {
                    // Example: with results 5, 7 and 9, local user 7 and existing friend 9, only 5
                    // is added and totInsert ends at 1.
                    if (r.ID != App.LocalUserID && !_friends_comunity.Contains(r.ID))
                    {
                        FriendsResult.Add(r);
                        totInsert++;
                    }
                }

                // With no new users, the not-found message is shown instead of an empty list.
                if (totInsert > 0)
                {
                    no_found_mess.IsVisible = false;
                    list_view.IsVisible = true;
                }
                else
                {
                    no_found_mess.IsVisible = true;
                    list_view.IsVisible = false;
                }

                invia_btn.IsEnabled = true;
                invia_btn.Opacity = 1.0;
            }
        }
    }
}
