/*
 * Fills a list row from a friends_DM binding context: the avatar comes from the remote user-circle
 * folder or a placeholder, and the team name is upper-cased. The row then shows a pending-request
 * status, a shirt image or, in search mode, the action container. The mode flag is set only in a
 * constructor, so it is fixed before binding.
 */
using System;
using System.CodeDom.Compiler;
using System.Net.NetworkInformation; 
using System.Runtime.InteropServices.ComTypes;
using System.Timers;

using Xamarin.Forms;

namespace MitaTo.ViewsPart
{
	public partial class FriendsListRow
	{
		/// <summary>
		/// Search mode; stays false with the parameterless constructor.
		/// </summary>
		bool IsInCerca;
		public FriendsListRow()
		{
			InitializeComponent();
		}

		public FriendsListRow(bool _IsInCerca)
		{
			IsInCerca = _IsInCerca;
			InitializeComponent(); 
		}



        #region Private Method

		protected override void OnBindingContextChanged ()
		{
			var vm = (friends_DM)BindingContext;
			if (vm == null) {
				base.OnBindingContextChanged ();
				return;
			}


			if (!string.IsNullOrWhiteSpace (vm.image_path)) {
				// CacheValidity of 5 days.
				avatar.Source = new UriImageSource() {
					Uri = new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + Constants.RemoteImageFolderUserCircle + (vm.image_path) ),
					CachingEnabled = true,
					CacheValidity = new TimeSpan(5,0,0,0)
				};
			}
			else
				avatar.Source = "segnaposto";

			if (!string.IsNullOrWhiteSpace (vm.team)) {
				team.Text = vm.team.ToUpper ();
			}

			// All three are hidden first so each binding reveals only its own case.
			status_cnt.IsVisible = false;
			action_cnt.IsVisible = false;
			maglia.IsVisible = false;

			if (!IsInCerca) {
				if (vm.is_pending) {
					status_cnt.IsVisible = true;	
					// Someone else's request awaits the local user's answer.
					if (vm.id_user_from != App.LocalUserID) {
						status_label.Text = "Waiting for your Response";
					} else {
						// When the local user sent the request, the label shows its XAML text again,
						// as a reused row may hold the other one.
						status_label.Text = "Awaiting Confirmation";
					}

				} else {

					maglia.IsVisible = true;
					string TmpValue = "maglietta_01.png";

					// Empty path keeps the default shirt file.
					if (!String.IsNullOrEmpty (vm.t_shirt_path)) {
						TmpValue = vm.t_shirt_path;
					}


					maglia.Source = new UriImageSource() {
						Uri = new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + "magliette/" + TmpValue ?? ""),
						CachingEnabled = false
					};
				}
			} else {
				action_cnt.IsVisible = true;	
			}

			base.OnBindingContextChanged ();
		}
	}

    #endregion

}
