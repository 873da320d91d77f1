/*
 * Holds the app-wide state for login, locally stored friends and battles, and the Bluetooth LE
 * link to a device. The constructor shows MainPage and checks for a saved user file: with no file
 * or an empty stored key it opens the login modal, otherwise it restores the user and runs
 * CaricaDati. CaricaDati loads the JSON files, starts BLE, and when there is connectivity
 * refreshes the user, friends and battles over REST, writing each successful response back to its
 * file. Discovery lists devices whose name contains "foot" and connects automatically to the one
 * matching local_Device. Connetti then routes notifications through ValueUpdatedFun to UserWin or
 * GoJuggleWin. UserWin and AchievWin must be assigned before the login, data or connection paths
 * run, because those paths call them directly.
 */
using Xamarin.Forms;
using MitaTo.Views;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Exceptions;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Plugin.BLE;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System;

namespace MitaTo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Xamarin.Forms.Application
	{
		/// <summary>
		/// Static handle to the single App instance, assigned in the constructor so pages can reach
		/// its instance members and collections.
		/// </summary>
		public static App _root;

		public IBluetoothLE CurrentBLE;
		public IAdapter adapter;
		/// <summary>
		/// Shared across the app. Connetti compares it by reference to skip reconnecting to the
		/// same device, and it is cleared on a failed connect or on connection loss.
		/// </summary>
		public static IDevice ConnectedDevice;

		public IService BLEservice;
		public static bool IsConnected = false;
		/// <summary>
		/// Set while the connect and characteristic setup are in progress. A second Connetti call
		/// during that time shows a busy alert instead of connecting.
		/// </summary>
		public static bool IsConnectingToDevice = false;
		/// <summary>
		/// Both lists are emptied at every scan start and then seeded with the adapter's
		/// already-connected devices. Discovery adds matching devices to the first list, and only
		/// the remembered device to the second.
		/// </summary>
		public static ObservableCollection<IDevice> All_DevicesList = new ObservableCollection<IDevice>();
		public static ObservableCollection<IDevice> My_DevicesList = new ObservableCollection<IDevice>();

		/// <summary>
		/// The ValueUpdated handler is attached once per successful connection and detached on
		/// failure or connection loss, so notifications are not handled twice.
		/// </summary>
		private ICharacteristic my_char_notify;
		private ICharacteristic my_char_write;
		
		/// <summary>
		/// Pages assigned from outside this class. Only GoJuggleWin is checked for null before use.
		/// </summary>
		public GoJuggle GoJuggleWin;
		public TempWebViewAchiev AchievWin;
		public UserHome UserWin;

		public ISaveAndLoad fileService;

		public static int ScreenHeight { get; set; }
		public static int ScreenWidth { get; set; }

		public static TabbedPage RefMainTabGroup { get; set; }

		/// <summary>
		/// File names are passed as-is to fileService, which resolves where they are stored.
		/// </summary>
		public string LocalBattlesData = "LocalBattlesData.json";
		public string LocalFriendsListData = "LocalFriendsListData.json";
		public string LocalDeviceData = "LocalDeviceData.json";

		public static bool IsNotConnect { get; set; }
		public static string LocalUserData { get; set; }

		public static login_out_DM local_userObj { get; set; }
		public static int LocalUserID { get; set; }
		public static string LocalUserToken { get; set; }
		public static string LocalUserNicename { get; set; }
		public static string LocalUserImagePath { get; set; }
		public static bool IsLoginWinOpen { get; set; }
		public static bool TokenVerificato { get; set; }
		public static bool IsUserLoggedIn { get; set; }
		/// <summary>
		/// Id and battery level of the last connected device. DeviceDiscovered compares new devices
		/// against this Id to reconnect on its own, and it is nulled whenever the connection fails
		/// or is lost.
		/// </summary>
		public Local_device local_Device { get; set; }

		/// <summary>
		/// Last battery byte received. Only a changed value triggers UserWin.UpdateBatteryVal.
		/// </summary>
		public int _BatteryStatus = 0;
		private bool EventiBLESottoscritti = false;

		public static ResourceDictionary Resou { get; set; }
		public ObservableCollection<friends_DM> AllFriends;
		public ObservableCollection<Battle_DM> AllBattles;

		public App()
		{
			InitializeComponent();
			_root = this;
			// The XAML resource dictionary is exposed statically so code without an App reference
			// can read styles.
			Resou = (ResourceDictionary)Current.Resources;
			fileService = DependencyService.Get<ISaveAndLoad>();

			LocalUserData = "LocalUserData_t.json";
			LocalUserToken = "";
			LocalUserID = 0;

			IsUserLoggedIn = false;
			TokenVerificato = false;

			AllFriends = new ObservableCollection<friends_DM>();
			AllBattles = new ObservableCollection<Battle_DM>();

			// apre mainpage
			MainPage = new MainPage();

			// Runs last so MainPage already exists when a login modal is pushed from
			// RefMainTabGroup. The stored-user branch is async void, so the constructor returns
			// before the user file has been read.
			CheckLogin();
		}
		//****************************************************

		//****************************************************
		public void AvviaBLE()
		{
			CurrentBLE = CrossBluetoothLE.Current;
			adapter = CrossBluetoothLE.Current.Adapter;
			// Creating the adapter before CercaDevice is required, because CercaDevice attaches
			// its event handlers to it.
			CercaDevice();
		}
		//****************************************************
		public async Task<bool> CaricaDatiLocal()
		{
			string risp_tostring = "";
			//FRIENDS
			risp_tostring = "";
			if (fileService.FileExists(LocalFriendsListData))
			{
				risp_tostring = await fileService.LoadTextAsync(LocalFriendsListData);
				listfriends_out_DM risp_oggetto = JsonConvert.DeserializeObject<listfriends_out_DM>(risp_tostring);
				if (!string.IsNullOrEmpty(risp_oggetto.resCode.ToString()))
				{
					if (risp_oggetto.resCode == 200)
					{
						AllFriends.Clear();
						foreach (friends_DM FR in risp_oggetto.records)
						{
							AllFriends.Add(FR);
						}
					}
				}
			}
			//BATTLES
			risp_tostring = "";
			if (fileService.FileExists(LocalBattlesData))
			{
				risp_tostring = await fileService.LoadTextAsync(LocalBattlesData);
				Battles_out_DM risp_oggetto = JsonConvert.DeserializeObject<Battles_out_DM>(risp_tostring);
				if (!string.IsNullOrEmpty(risp_oggetto.resCode.ToString()))
				{
					if (risp_oggetto.resCode == 200)
					{
						AllBattles.Clear();
						foreach (Battle_DM BTL in risp_oggetto.records)
						{
							AllBattles.Add(BTL);
						}
					}
				}
			}
			return true;
		}
		//****************************************************
		public async Task<bool> RimuoviDatiLocal()
		{
			string risp_tostring = "";
			//FRIENDS
			AllFriends.Clear();

			//reset friends data
			listfriends_out_DM risp_friends = new listfriends_out_DM { resCode = 0, resMess = "", records = new List<friends_DM>() };
			risp_tostring = JsonConvert.SerializeObject(risp_friends);
			if (risp_tostring!="")
			{
				await fileService.SaveTextAsync(LocalFriendsListData, risp_tostring);
			}
			//BATTLES
			risp_tostring = "";
			AllBattles.Clear();

			//reset battles data
			Battles_out_DM risp_battles = new Battles_out_DM { resCode = 0, resMess = "", records = new List<Battle_DM>() };
			risp_tostring = JsonConvert.SerializeObject(risp_battles);
			if (risp_tostring != "")
			{
				await fileService.SaveTextAsync(LocalBattlesData, risp_tostring);
			}
			return true;
		}
		//****************************************************
		public async Task<bool> CaricaDati()
		{
			await CaricaDatiLocal();
			AvviaBLE();

			if (ChiamateREST.HasConnectivity())
			{
				string risp_tostring;
				ChiamateREST myREST = new ChiamateREST();

				//AGGIORNO IL LOCAL USER			
				risp_tostring = "";
				login_in_DM params1 = new login_in_DM { ID = LocalUserID, user_activation_key = LocalUserToken };

				login_out_DM risp_oggetto1 = await myREST.ReloadUserData(params1);

				// On success the returned object becomes local_userObj and is saved, so the next
				// launch restores the refreshed token.
				if (risp_oggetto1.resCode == 200)
				{
					local_userObj = risp_oggetto1;
					LocalUserID = local_userObj.ID;
					LocalUserToken = local_userObj.user_activation_key;
					LocalUserNicename = local_userObj.user_nicename;
					IsUserLoggedIn = true;
					IsLoginWinOpen = false;
					await SaveUserInJsonLocale();
					UserWin.UpdateValoriUtente();
					AchievWin.ResettaHtml();
				}

				// AGGIORNO AMICI
				risp_tostring = "";
				req_user_DM params2 = new req_user_DM { ID = LocalUserID };				
				listfriends_out_DM friendOut = await myREST.GetFriends(params2);
				if (friendOut.resCode == 200)
				{
					// The response is written to the file before the collection is replaced, so
					// the file and the in-memory list hold the same records.
					risp_tostring = JsonConvert.SerializeObject(friendOut);
					if (risp_tostring != "")
					{
						await fileService.SaveTextAsync(LocalFriendsListData, risp_tostring);
						AllFriends.Clear();
						foreach (friends_DM FR in friendOut.records)
						{
							AllFriends.Add(FR);
						}
					}
				}
				
				// AGGIORNO BATTLES
				risp_tostring = "";
				// Unlike the friends request, the battles request also carries the token.
				req_user_DM params3 = new req_user_DM { ID = LocalUserID, user_activation_key = LocalUserToken };
				Battles_out_DM battlesOut = await myREST.GetAllMyBattle(params3);
				if (battlesOut.resCode == 200)
				{
					risp_tostring = JsonConvert.SerializeObject(battlesOut);
					if (risp_tostring != "")
					{
						await fileService.SaveTextAsync(LocalBattlesData, risp_tostring);
						AllBattles.Clear();
						foreach (Battle_DM BT in battlesOut.records)
						{
							AllBattles.Add(BT);
						}
					}
				}
			}
			return true;
		}
		//****************************************************
		protected override void OnStart()
		{
			// Handle when your app starts
		}
		//****************************************************
		protected override void OnSleep()
		{
			// Handle when your app sleeps
		}
		//****************************************************
		protected override void OnResume()
		{
			// Handle when your app resumes
		}
		//*******************************************
		public static void ApriLoginWin()
		{
			// The flag stops a second login modal from stacking. The push is not awaited, and it
			// runs without animation from the current tab's navigation.
			if (!IsLoginWinOpen)
			{
				LoginPage loginWin = new LoginPage();
				RefMainTabGroup.CurrentPage.Navigation.PushModalAsync(loginWin,false);
				IsLoginWinOpen = true;
			}
		}
		//**************************************************
		public void ChiudiLoginWin()
		{
			// Pops whatever modal is on top of the current tab, so this relies on the login page
			// being the topmost one.
			if (IsLoginWinOpen)
			{
				RefMainTabGroup.CurrentPage.Navigation.PopModalAsync();
				IsLoginWinOpen = false;
			}
		}
		//**************************************************
		public async void ChiudiTutteModal()
		{
			// The stack size is read once, and that many pops follow, with only the first one
			// animated. For example, with 3 modals the first closes with animation and the other
			// two close instantly.
			var numModals = RefMainTabGroup.CurrentPage.Navigation.ModalStack.Count;
			for (int currModal = 0; currModal < numModals; currModal++)
			{
				await RefMainTabGroup.CurrentPage.Navigation.PopModalAsync(currModal == 0);
			}
			if (IsLoginWinOpen)
			{
				IsLoginWinOpen = false;
			}
		}
		//**************************************************
		public async Task LogoutFunction()
		{
			// Saving a user with ID 0 and an empty key makes the next launch's ControllaLocalUser
			// open the login page.
			local_userObj = new login_out_DM { resCode = 0, resMess = "", ID = 0, user_activation_key = "" };
			LocalUserID = local_userObj.ID;
			LocalUserToken = local_userObj.user_activation_key;
			LocalUserNicename = local_userObj.user_nicename;
			await SaveUserInJsonLocale();
			await RimuoviDatiLocal();
			UserWin.UpdateValoriUtente();
			AchievWin.ResettaHtml();
			IsUserLoggedIn = false;
			ApriLoginWin();
		}
		//**************************************************
		private void CheckLogin()
		{
			// A missing user file means nobody has logged in on this install.
			if (!fileService.FileExists(LocalUserData))
			{
				ApriLoginWin();
			}
			else
			{
				ControllaLocalUser();				
			}
		}
		//**************************************************
		private async void ControllaLocalUser()
		{
			string risp_tostring = await fileService.LoadTextAsync(LocalUserData);
			login_out_DM risp_oggetto = JsonConvert.DeserializeObject<login_out_DM>(risp_tostring);
			// An empty key is the state LogoutFunction writes, so it is treated as logged out.
			if (string.IsNullOrEmpty(risp_oggetto.user_activation_key))
			{
				ApriLoginWin();
			}
			else
			{
				local_userObj = risp_oggetto;
				LocalUserID = local_userObj.ID;
				LocalUserToken = local_userObj.user_activation_key;
				LocalUserNicename = local_userObj.user_nicename;
				IsUserLoggedIn = true;
				IsLoginWinOpen = false;
				// The UI refresh calls below run after CaricaDati, whether or not the server
				// reload succeeded.
				await CaricaDati();
				UserWin.UpdateValoriUtente();
				AchievWin.ResettaHtml();
			}

		}
		//****************************************************
		//****************************************************
		//****************************************************
		public void CercaDevice()
		{
			// The adapter is the same on every call (each CaricaDati, a permission grant), so its
			// events are subscribed only once; otherwise each device would be listed once a call.
			if (!EventiBLESottoscritti)
			{
			EventiBLESottoscritti = true;
			adapter.DeviceConnectionLost += DeviceConnectionLostFun;
			adapter.DeviceDiscovered += (s, e) =>
			{
				// Unnamed devices are skipped. The lowercase comparison matches any casing, so
				// both "FootPad" and "MYFOOT" pass.
				if (!string.IsNullOrEmpty(e.Device.Name) && e.Device.Name.ToLower().Contains("foot"))
				{
					All_DevicesList.Add(e.Device);
					if (local_Device != null)
					{
						if (e.Device.Id == local_Device.Id)
						{
							My_DevicesList.Add(e.Device);
							// An async void wrapper is used here because the event handler cannot
							// await the connect.
							ConnettiDirect(e.Device);
						}
					}
				}
			};
			}

			// Runs on every call, even when the handlers were already attached, so each call
			// restarts discovery from empty lists.
			StartBLEScanning();
		}
		//*************
		public async void StartBLEScanning()
		{
			// An active scan is stopped first so the lists can be rebuilt before scanning starts
			// again.
			if (adapter.IsScanning)
			{
				await adapter.StopScanningForDevicesAsync();
			}

			All_DevicesList.Clear();
			My_DevicesList.Clear();
			// Clearing the adapter's own cache allows devices seen before to be reported again in
			// the new scan.
			adapter.DiscoveredDevices.Clear();
			foreach (var p in adapter.ConnectedDevices)
			{
				All_DevicesList.Add(p);
				My_DevicesList.Add(p);
			}
			await adapter.StartScanningForDevicesAsync();
		}

		//*************
		public async Task Connetti(IDevice _device)
		{
			//controlla se già connesso
			if (_device == ConnectedDevice)
				return;
			// disconnetti attuale device
			try
			{
				// A DeviceConnectionException during disconnect is ignored, so the new connection
				// is still attempted.
				if (ConnectedDevice != null)
				{
					await adapter.DisconnectDeviceAsync(ConnectedDevice);
				}
			}
			catch (DeviceConnectionException)
			{
			}

			if (!IsConnectingToDevice)
			{
				try
				{
					// prepara nuova connessio
					IsConnectingToDevice = true;
					await adapter.ConnectToDeviceAsync(_device);
					ConnectedDevice = _device;
					// The new Id is stored together with the current battery value.
					local_Device = new Local_device { Id = ConnectedDevice.Id, BatteryStatus = _BatteryStatus };

					// The old service and characteristic references are cleared before the lookup.
					// This way the catch block only ever detaches the handler from this
					// connection's characteristic.
					BLEservice = null;
					my_char_notify = null;
					my_char_write = null;
					BLEservice = await ConnectedDevice.GetServiceAsync(Guid.Parse("0000ff00-0000-1000-8000-00805f9b34fb"));

					if (BLEservice != null)
					{
						my_char_notify = await BLEservice.GetCharacteristicAsync(Guid.Parse("0000ff02-0000-1000-8000-00805f9b34fb"));
						// The handler is attached before notifications are started, so the first
						// update is not lost.
						my_char_notify.ValueUpdated += ValueUpdatedFun;
						await MyAvviaUpdateAsync();
						my_char_write = await BLEservice.GetCharacteristicAsync(Guid.Parse("0000ff01-0000-1000-8000-00805f9b34fb"));
						// Set only after the service lookup and both characteristic lookups have
						// completed.
						IsConnected = true;
					}
					else
					{
						ConnectedDevice = null;
						local_Device = null;
					}
					UserWin.UpdateValoriUtente();
					IsConnectingToDevice = false;
				}
				catch (Exception)
				{
					// Whatever the failure, no device is left marked as connected: the previous one
					// was disconnected above, and a cleared ConnectedDevice lets the next attempt on
					// the same device run instead of returning early.
					if (my_char_notify != null) { my_char_notify.ValueUpdated -= ValueUpdatedFun; }
					IsConnected = false;
					ConnectedDevice = null;
					local_Device = null;
					IsConnectingToDevice = false;
					UserWin.UpdateValoriUtente();
				}
			}
			else
			{
				await RefMainTabGroup.CurrentPage.DisplayAlert("The App is busy", "Connecting to another device...", "OK");
			}
		}

		/// <summary>
		/// Fire-and-forget form of Connetti for callers that cannot await, such as the discovery
		/// handler.
		/// </summary>
		public async void ConnettiDirect(IDevice _device)
		{
			await Connetti(_device);
		}

		/// <summary>
		/// This async void pair suits event handlers. The Task pair below can be awaited, which is
		/// how Connetti lets a start failure reach its catch block.
		/// </summary>
		public async void MyAvviaUpdate()
		{
			if (my_char_notify != null)
			{
				await my_char_notify.StartUpdatesAsync();
			}
		}
		/// <summary>
		/// Exceptions from stopping updates are swallowed in both stop variants.
		/// </summary>
		public async void MyFermaUpdate()
		{
			if (my_char_notify != null)
			{
				try
				{
					await my_char_notify.StopUpdatesAsync();
				}
				catch (Exception ex)
				{

				}
			}
		}

		public async Task MyAvviaUpdateAsync()
		{
			if (my_char_notify != null)
			{
				await my_char_notify.StartUpdatesAsync();
			}
		}
		public async Task MyFermaUpdateAsync()
		{
			if (my_char_notify != null)
			{
				try
				{
					await my_char_notify.StopUpdatesAsync();
				}
				catch (Exception ex)
				{

				}
			}
		}
		//***************
		private void ValueUpdatedFun(object o, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args)
		{
			byte[] bytearray = args.Characteristic.Value;
			// Packets shorter than 3 bytes cannot carry the header and type byte, so they are
			// dropped.
			if (bytearray == null || bytearray.Length < 3)
			{
				return;
			}
			if (bytearray[0] == 0xfe && bytearray[1] == 0x0e) //header
			{
				// The battery branch needs a fourth byte. For example, fe 0e e1 55 sets
				// _BatteryStatus to 85 and refreshes the UI only if the previous value differed.
				if (bytearray[2] == 0xe1 && bytearray.Length > 3) //battery
				{
					if (_BatteryStatus != bytearray[3])
					{
						_BatteryStatus = bytearray[3];
						UserWin.UpdateBatteryVal();
					}
				}
				else if (bytearray[2] == 0xe2) // GO_JUGGLE speeddata   
				{
					if (GoJuggleWin != null)
					{
						// The whole packet, header included, is passed to the page for parsing.
						GoJuggleWin.LeggiDatiDaBLE(bytearray);
					}
				}
			}
		}
		//******************
		public async Task SettaBLE_action(string _codice_richiesta)
		{
			// The write happens only if the characteristic reports that it can be written.
			if (my_char_write.CanWrite)
			{
				await my_char_write.WriteAsync(GetBytes(_codice_richiesta));
			}
		}

		private static byte[] GetBytes(string text)
		{
			// Splits on spaces, drops empty tokens and parses each one as hex. For example, "A0 01
			// FF" becomes {0xA0, 0x01, 0xFF}. A token that is not hex or is above FF makes
			// Convert.ToByte throw.
			return text.Split(' ').Where(token => !string.IsNullOrEmpty(token)).Select(token => Convert.ToByte(token, 16)).ToArray();
		}

		//********* AGGIUNGI DEVICE RAPIDO DA LISTA DEVICES E CONNETTIAMO
		public async Task AddAndConnectDevice(IDevice _device)
		{
			// The chosen device replaces any earlier entry, so it becomes the only device in
			// My_DevicesList before connecting.
			My_DevicesList.Clear();
			My_DevicesList.Add(_device);
			await Connetti(_device);
		}

		//DEVICE CONNECT
		public async Task ConnectMyDevice(IDevice _device)
		{
			await Connetti(_device);
		}

		private void MyDevicesList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
		}

		//*****************
		public void Traccia()
		{

		}
		//********************************************
		public static async Task Sleep(int ms)
		{
			await Task.Delay(ms);
		}
		//********************************************
		public static async Task OpenModalWin(ContentPage _page_to_open)
		{
			// These helpers use Application.Current.MainPage navigation, not the current tab's
			// navigation that the login helpers use.
			await Application.Current.MainPage.Navigation.PushModalAsync(_page_to_open);
		}
		//*****
		public static async Task OpenModalDeviceModalList()
		{
			DeviceModalList deviceModalList = new DeviceModalList();
			await Application.Current.MainPage.Navigation.PushModalAsync(deviceModalList);
		}
		//********************************************
		public static async void XcloseOnTap()
		{
			// An async void wrapper around CloseModal, for tap handlers that cannot await.
			await CloseModal();
		}
		//********************************************
		public static async Task CloseModal()
		{
			await Application.Current.MainPage.Navigation.PopModalAsync();
		}

		public async Task SaveUserInJsonLocale()
		{
			// The file written here is the one CheckLogin and ControllaLocalUser read at startup.
			string risp_tostring = JsonConvert.SerializeObject(local_userObj);
			if (risp_tostring != "")
			{
				await fileService.SaveTextAsync(LocalUserData, risp_tostring);
			}
		}

		//********************************************
		private void DeviceConnectionLostFun(object s, Plugin.BLE.Abstractions.EventArgs.DeviceErrorEventArgs e)
		{
			// Only the loss of the remembered device resets the connection state and notifies the
			// pages.
			if (local_Device != null && e.Device.Id == local_Device.Id)
			{
				my_char_notify.ValueUpdated -= ValueUpdatedFun;
				if (GoJuggleWin != null)
				{
					GoJuggleWin.ConnessionePersa();
				}
				IsConnected = false;
				IsConnectingToDevice = false;
				ConnectedDevice = null;
				local_Device = null;
				UserWin.UpdateValoriUtente();
			}
			// Scanning restarts after any device is lost, so the device lists are rebuilt.
			StartBLEScanning();
		}

	}
}
