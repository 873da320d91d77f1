/*
 * Fills one match row from a Battle_DM each time its binding context changes: a win or loss icon
 * or a status label, the stadium image, and the other players' names. The result comes from
 * comparing winner with App.LocalUserID; royal matches list up to four opponents, other matches
 * show one.
 */
using System;

using Xamarin.Forms;
using MitaTo;

namespace MitaTo.ViewsPart
{
    public partial class BattleListRow : Grid
    {
        public BattleListRow()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // A direct cast, so a non-null context of another type throws; a null context skips
            // every update.
            Battle_DM item = (Battle_DM)this.BindingContext;
            if (item != null)
            {
                // The same row can be bound to another match, so every result state and both
                // player views are hidden first; otherwise an earlier one would stay visible.
                status_label.IsVisible = false;
                coppa_win.IsVisible = false;
                you_lost.IsVisible = false;
                user_in_royalBattle.IsVisible = false;
                user_in_singleBattle.IsVisible = false;

                // Unfinished matches show only the status label, never a win or loss icon.
                if (item.completata == true)
                {
                    if (item.winner == App.LocalUserID)
                    {
                        coppa_win.IsVisible = true;
                    }
                    else {
                        you_lost.IsVisible = true;
                    }
                }
                else
                {
                    status_label.IsVisible = true;
                }

                if (!String.IsNullOrWhiteSpace(item.img_stadio))
                {
                    // The URL joins the web constants, the stadium and circle folders, the image
                    // name and ".png".
                    stadio.Source = new UriImageSource
                    {
                        Uri = new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + "stadium/" + Constants.RemoteImageFolderUserCircle + item.img_stadio + ".png"),
                        CachingEnabled = true, // Android will cache the image instead of downloading each time
                        CacheValidity = new TimeSpan(5, 00, 00, 00) //android will keep image cached for 5 days
                    };
                }
                else {
                    // A plain string converts implicitly to a file image source.
                    stadio.Source = "segnaposto";
                }

                if (item.is_royal == true)
                {
                    user_in_royalBattle.IsVisible = true;
                    user_in_royalBattle.Text = "";
                    // i counts only the names added, so the local user never takes a slot. With
                    // the local user plus five others, the first four others are shown, one per
                    // line, each with a trailing space.
                    int i = 0;
                    foreach (Battle_users_DM user in item.utenti)
                    {
                        if (i < 4)
                        {
                            if (user.id_user != App.LocalUserID)
                            {
                                if (!String.IsNullOrEmpty(user_in_royalBattle.Text))
                                {
                                    user_in_royalBattle.Text += "\n";
                                }
                                user_in_royalBattle.Text += user.user_nicename + " ";
                                i++;
                            }
                        }
                    }
                }
                else {

                    user_in_singleBattle.IsVisible = true;
                    singleBattle_opponent.Text = "";
                    foreach (Battle_users_DM user in item.utenti)
                    {
                        if (user.id_user != App.LocalUserID)
                        {
                            // Assigned rather than appended, so if several other users exist, the
                            // last one in utenti is shown.
                            singleBattle_opponent.Text = user.user_nicename;
                        }
                    }
                }

            }

            // Runs after the update, and also for a null context.
            base.OnBindingContextChanged();
        }
    }
}
