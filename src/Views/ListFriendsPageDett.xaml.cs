/*
 * Displays one friend entry taken from the BindingContext. It loads the avatar and t-shirt images
 * from remote URLs and shows one of three panels, depending on whether the friendship is pending
 * and who sent the request. The accept and reject handlers build a request from the local user's
 * ID and token plus the bound user's ID, and send it through the REST client. On a 200 response
 * they refresh the calling list page and pop back.
 */
using System;
using Xamarin.Forms;


using Xamarin.Forms.Xaml;


namespace MitaTo.Views {
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class ListFriendsPageDett : ContentPage {

        /// <summary>
        /// This is the list page refreshed after a successful answer; only the one-argument
        /// constructor sets it.
        /// </summary>
        ListFriendsPage ChiChiama;

        /// <summary>
        /// Captured on each binding and sent as the requesting user's ID in both accept and reject.
        /// </summary>
        int current_user_ID;
        
        public ListFriendsPageDett(ListFriendsPage _ChiChiama) {
        ChiChiama = _ChiChiama;
        InitializeComponent();
    }
    
    public ListFriendsPageDett() {
      InitializeComponent();
    }
    
    protected override void OnBindingContextChanged() {
      
      this.Title = "FRIENDS";
      
      // A null context stays null and returns early below; a context of another type makes this
      // cast throw.
      friends_DM _dati = (friends_DM)BindingContext;
      
      if(_dati == null) {
        base.OnBindingContextChanged();
        return;
      }
        
      current_user_ID = _dati.ID;
      
      //avatar vari
      if(!string.IsNullOrWhiteSpace(_dati.image_path))
        avatar.Source = new UriImageSource {
          Uri = new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + 
                        Constants.RemoteImageFolderUserCircle + _dati.image_path),
          CachingEnabled = true,
          CacheValidity = new TimeSpan(5, 0, 0, 0)
        };
      else
        avatar.Source = "segnaposto";
      
      
      // This default is used when the shirt path is null or empty, whereas the avatar check also
      // treats whitespace as missing.
      string my_maglia = "maglietta_01.png";
      
      if(!string.IsNullOrEmpty(_dati.t_shirt_path)) {
        my_maglia = _dati.t_shirt_path;
      }
      
      //CARICA MAGLIE
      this.maglia.Source = new UriImageSource {
        Uri = new Uri(Constants.WebUrlProtocol + Constants.WebUrl + Constants.RemoteImageFolder + "magliette/" + my_maglia),
          
        CachingEnabled = false
      };
        
        
      // All three panels are hidden first so a rebinding never leaves an earlier state visible;
      // exactly one is shown below.
      status_cnt.IsVisible = false;
      action_cnt.IsVisible = false;
      dati_utente_cnt.IsVisible = false;
      
      
      if(_dati.is_pending) {
        // A pending request sent by the local user only shows its status; one received shows the
        // accept/reject actions.
        if(_dati.id_user_from == App.LocalUserID) {
          //sono io che ho richiesto l'amicizia
          status_cnt.IsVisible = true;
        }
        else {
          //sono io che devo rispondere alla richiesta
          action_cnt.IsVisible = true;
        }
      }
      else {
        dati_utente_cnt.IsVisible = true;
      }
        
        base.OnBindingContextChanged();
    }
        
        
    #region AZIONI DI RICHIESTA AMICIZIA
    //Rifiuta easy
    private void RifiutaAmicizia(object sender, EventArgs e) {
      
      Richieste_friends_in_DM _RFI = new Richieste_friends_in_DM {
        ID = App.LocalUserID,
        user_activation_key = App.LocalUserToken,
        id_user_from = current_user_ID,
        accetta = false
      };
      
        InviaRichiesta(_RFI);
    }
        

    //Accetta easy
    private void ConfermaAmicizia(object sender, EventArgs e) {
      
      Richieste_friends_in_DM _RFI = new Richieste_friends_in_DM {
        ID = App.LocalUserID,
        user_activation_key = App.LocalUserToken,
        id_user_from = current_user_ID,
        accetta = true
      };
      
        
        InviaRichiesta(_RFI);
    }
        

    private async void InviaRichiesta(Richieste_friends_in_DM _input_data) {
        
      
      ChiamateREST ws = new ChiamateREST();
      out_DM result = await ws.AccettaRifiutaAmicizia(_input_data);
      
      // Any other code leaves the page open with no feedback.
      if(result.resCode == 200) {
        await ChiChiama.RefreshData();
        await Navigation.PopAsync();
      }
    }
        
        #endregion
    
  }
}
