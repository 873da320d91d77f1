/*
 * Grid row for one friend entry; when its binding context changes it reads a Battle_users_DM and
 * labels pending entries "Waiting".
 */
using Xamarin.Forms;

namespace MitaTo.ViewsPart
{
    public partial class FriendsListSimpleRow : Grid
    {
        public FriendsListSimpleRow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The flag's value is never read; this overload always hides the status label.
        /// </summary>
        public FriendsListSimpleRow(bool _isNew)
        {
            InitializeComponent();
            this.status_label.IsVisible = false;
        }

        protected override void OnBindingContextChanged()
        {
            // This is a direct cast, so a non-null context of any other type throws.
            Battle_users_DM _battle_user_dm= (Battle_users_DM)this.BindingContext;
            if (_battle_user_dm == null)
            {
                base.OnBindingContextChanged();
                return;
            }

            if (_battle_user_dm.is_pending)
            {
                this.status_label.Text = "Waiting";
            }

            base.OnBindingContextChanged();
        }
    }
}
