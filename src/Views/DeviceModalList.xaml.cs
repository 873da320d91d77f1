/*
 * Shows a page of Bluetooth devices in two groups: the devices in App.My_DevicesList, and the
 * devices in App.All_DevicesList that are not in it. On construction it checks location
 * permission. If permission is granted it builds the rows; otherwise it hides the lists and shows
 * the error container. Tapping a row in the first group reconnects that device, and tapping a row
 * in the second group adds and connects it; either way a new BLE scan starts afterwards. The back
 * button closes the page through App.XcloseOnTap, and the reload button restarts scanning.
 */
using Xamarin.Forms;
using System;
using System.Linq;
using MitaTo.ViewsPart;
using Plugin.BLE.Abstractions.Contracts;

namespace MitaTo.Views
{
    public partial class DeviceModalList : ContentPage
    {
        /// <summary>
        /// Set only by Avvia once the permission check finishes, so it stays false while that check
        /// is still pending.
        /// </summary>
        bool canReadLocation;
        /// <summary>
        /// Both this field and row are overwritten on every loop pass of AggiornaListaDevice, so
        /// they only ever hold the last row built.
        /// </summary>
        TapGestureRecognizer TapRow;

        DeviceListRow row;

        public DeviceModalList()
        {
            InitializeComponent();

            TapGestureRecognizer tgr = new TapGestureRecognizer()
            {
                Command = new Command((val) =>
                {
                    App.XcloseOnTap();
                })
            };
            x_back_btn.GestureRecognizers.Add(tgr);

            TapGestureRecognizer tgr2 = new TapGestureRecognizer()
            {
                Command = new Command((val) =>
                {
                    App._root.StartBLEScanning();
                })
            };
            reload_btn.GestureRecognizers.Add(tgr2);

            // Avvia is async void and is not awaited, so the constructor returns before the
            // permission check completes.
            Avvia();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Both collections share one handler, and any change to either one rebuilds the whole
            // page. The page listens to the App-level collections only while it is shown, so a
            // closed page is not kept alive by them; coming back, it catches up on what changed.
            App.All_DevicesList.CollectionChanged += MyDevicesList_CollectionChanged;
            App.My_DevicesList.CollectionChanged += MyDevicesList_CollectionChanged;
            // While the permission check is still pending this is skipped, and Avvia builds the
            // list once permission arrives.
            if (canReadLocation) { AggiornaListaDevice(); }
        }

        protected override void OnDisappearing()
        {
            App.All_DevicesList.CollectionChanged -= MyDevicesList_CollectionChanged;
            App.My_DevicesList.CollectionChanged -= MyDevicesList_CollectionChanged;
            base.OnDisappearing();
        }

        async void Avvia()
        {
            canReadLocation = await CheckPermessi(Plugin.Permissions.Abstractions.Permission.Location);
            if (canReadLocation)
            {
                AggiornaListaDevice();
            }
            else
            {
                // Without permission no rows are ever built, and only the error container is
                // shown.
                liste_cnt.IsVisible = false;
                error_mess_cnt.IsVisible = true;
            }
        }

        /// <summary>
        /// Check dei permessi
        /// </summary>
        /// <returns>The permessi.</returns>
        /// <param name="PermissionType">Permission type.</param>
        async System.Threading.Tasks.Task<bool> CheckPermessi(Plugin.Permissions.Abstractions.Permission PermissionType)
        {
            // Stays false unless a Granted status is reached, or unless an exception is thrown.
            bool myReturn = false;

            try
            {
                // Controllo i permessi
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(PermissionType);
                // Se non ootnengo i permessi li chiedo
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The explanation alert appears only when the platform asks for one before the
                    // request is made again.
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(PermissionType))
                    {
                        await DisplayAlert("Need location", "Gunna need that location", "OK");
                    }

                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(PermissionType);
                    // Best practice to always check that the key exists
                    if (results.ContainsKey(PermissionType))
                    {
                        // If the result has no entry for this permission, status keeps its earlier
                        // non-granted value.
                        status = results[PermissionType];
                        if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            // BLE is started here only when permission is granted during this
                            // call; a permission that was already granted skips this branch.
                            App._root.AvviaBLE();
                        }
                    }
                }

                // Se i permessi sono disponibili continuo
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    myReturn = true;
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    // Any status other than Granted or Unknown shows this alert. An Unknown status
                    // returns false without any alert.
                    await DisplayAlert("Location Denied", "Can not continue, try again.", "OK");
                    myReturn = false;
                }
            }
            catch (Exception)
            {
                // Any exception counts as permission granted, so the device list is still built.
                myReturn = true;
            }

            return myReturn;
        }


        /// <summary>
        /// Quando la lista cambia
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The event data.</param>
        void MyDevicesList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The change details in e are ignored, and every change triggers a full rebuild of
            // both lists.
            AggiornaListaDevice();
        }

        /// <summary>
        /// Aggiungi e collega il device
        /// </summary>
        /// <param name="_device">Device.</param>
        public async void AddAndConnectDevice(Plugin.BLE.Abstractions.Contracts.IDevice _device)
        {
            // The add-and-connect finishes before the next scan starts. Because this is async
            // void, the tap command does not wait for either step.
            await App._root.AddAndConnectDevice(_device);
            App._root.StartBLEScanning();
        }

        /// <summary>
        /// Collega il device
        /// </summary>
        /// <param name="_device">Device.</param>
        public async void ConnectMyDevice(Plugin.BLE.Abstractions.Contracts.IDevice _device)
        {
            await App._root.ConnectMyDevice(_device);
            App._root.StartBLEScanning();
        }

        /// <summary>
        /// Aggiorna lista device
        /// </summary>
        public void AggiornaListaDevice()
        {
            // Clearing both lists first keeps a repeated rebuild from adding duplicate rows.
            MyDeviceList.Children.Clear();
            OtherDeviceList.Children.Clear();

            foreach (IDevice CurrDevice in App.My_DevicesList)
            {
                row = new DeviceListRow()
                {
                    BindingContext = CurrDevice
                };
                TapRow = new TapGestureRecognizer()
                {
                    Command = new Command((val) =>
                    {
                        // Each loop pass captures its own CurrDevice, so every row's command acts
                        // on the device shown in that row.
                        ConnectMyDevice(CurrDevice);
                    })
                };
                row.GestureRecognizers.Add(TapRow);
                MyDeviceList.Children.Add(row);
            }
            foreach (IDevice CurrDevice in App.All_DevicesList)
            {
                // Devices already in My_DevicesList are skipped here. For example, with A and B in
                // All_DevicesList and B in My_DevicesList, B appears only in the first group and A
                // only in the second.
                if (!App.My_DevicesList.Contains(CurrDevice))
                {
                    row = new DeviceListRow()
                    {
                        BindingContext = CurrDevice
                    };
                    TapRow = new TapGestureRecognizer()
                    {
                        Command = new Command((val) =>
                        {
                            AddAndConnectDevice(CurrDevice);
                        })
                    };
                    row.GestureRecognizers.Add(TapRow);
                    OtherDeviceList.Children.Add(row);
                }
            }
        }
    }
}
