using System;
using System.Linq;
using MitaTo;
using Xunit;
using static Tests.Harness;

namespace Tests
{
    public class SensorTests
    {
        /// <summary>Opens Practice from the Juggle tab and connects the sensor in the device list it opens.</summary>
        static void PracticeWithSensor()
        {
            StartAs(NewUser("anna"));
            Run("select list_view 0");
            ConnectSensor();
            Until("page GoJuggle \"GO PRACTICE\"");
        }

        /// <summary>
        /// NoInlining keeps the modal reference out of the test method's own frame. Only the weak
        /// reference then holds the page, so a collection can show whether the app still holds it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static WeakReference TopModal() => new WeakReference(Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Last());

        [Fact]
        public void Job7_DeviceListShowsOnlyFootDevicesConnectsRescansAndCloses()
        {
            StartAs(NewUser("anna"));
            Run("tab 3", "tap device_grid");
            string shown = Until("[OtherDeviceList 0] DeviceListRow");
            // The scan is over once exactly one device is listed and the adapter has stopped
            // scanning.
            Until(s => App.All_DevicesList.Count == 1 && !App._root.adapter.IsScanning, "the scan's end");
            shown = Run("show");
            Assert.Contains("Label: FootSensor", shown);
            Assert.DoesNotContain("Headphones", shown);
            Run("tap OtherDeviceList 0");
            shown = Until("[status_label] Label: Connected");
            // The connected device leaves the other-devices list and appears under MyDeviceList.
            Assert.DoesNotContain("[OtherDeviceList 0]", shown);
            Run("tap reload_btn");
            Until(s => !App._root.adapter.IsScanning, "the rescan's end");
            shown = Run("show");
            // Rescanning must not list the connected FootSensor a second time.
            Assert.Equal(1, shown.Split('\n').Count(l => l.Contains("Label: FootSensor")));
            Assert.Contains("[MyDeviceList 0] DeviceListRow", shown);
            var closedList = TopModal();
            Run("tap x_back_btn");
            Assert.Contains("[device_name] Label: FOOTSENSOR", Until("modals: 0"));
            // A closed list is no longer held by the app's device collections.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.False(closedList.IsAlive);
        }

        [Fact]
        public void Job8_TheSensorsBatteryReachesTheUserTab()
        {
            Environment.SetEnvironmentVariable("SENSOR_BATTERY", "35");
            PracticeWithSensor();
            Run("tab 3");
            Until("[battery_img] Image: battery_35");
        }

        [Fact]
        public void Job9_PracticeCountsTheSensorsJugglesStopsItselfAndSendsTheSession()
        {
            Environment.SetEnvironmentVariable("SENSOR_JUGGLES", "6");
            PracticeWithSensor();
            Run("tap tasto_start");
            string shown = Until("[tasto_start] Label: RESTART");
            // A 6-juggle session ends by itself, and the calories label is expected to read 03.
            Assert.Contains("[juggle_count] Label: 06", shown);
            Assert.Contains("[calories_count] Label: CALORIES: 03", shown);
            Run("tab 3");
            shown = Until("[last_session_txt] Label: 6");
            Assert.Contains("[record_session_txt] Label: 6", shown);

            Environment.SetEnvironmentVariable("SENSOR_JUGGLES", "3");
            Run("tab 0", "tap tasto_start");
            Until("[juggle_count] Label: 03");
            Until("[tasto_start] Label: RESTART");
            Run("tab 3");
            shown = Until("[last_session_txt] Label: 3");
            // A later 3-juggle session replaces the last-session value but not the record of 6.
            // The running total becomes 6 + 3 = 9.
            Assert.Contains("[record_session_txt] Label: 6", shown);
            Assert.Equal(9, App.local_userObj.juggle_total);

            // With 1000 juggles the session is still running, so tapping tasto_start stops it by
            // hand. That closes the page and clears App._root.GoJuggleWin.
            Environment.SetEnvironmentVariable("SENSOR_JUGGLES", "1000");
            Run("tab 0", "tap tasto_start");
            Until("[tasto_start] Label: STOP");
            Run("tap tasto_start");
            Until("page JugglesHome");
            Assert.Null(App._root.GoJuggleWin);
        }

        [Fact]
        public void Job10_ALostConnectionDuringASessionAlertsAndResetsTheCount()
        {
            // The sensor drops after 4. The session must then alert, show 00, and leave
            // App.IsConnected false.
            Environment.SetEnvironmentVariable("SENSOR_LOST_AFTER", "4");
            PracticeWithSensor();
            Run("tap tasto_start");
            UntilLog("> alert \"Error\": Connection lost... [OK]");
            Assert.Contains("[juggle_count] Label: 00", Run("show"));
            Run("tab 3");
            Until("[device_name] Label: NOT CONNECTED");
            Assert.False(App.IsConnected);
        }
    
        [Fact]
        public void ASessionWithNoJuggleNeverStopsItself()
        {
            Environment.SetEnvironmentVariable("SENSOR_JUGGLES", "0");
            PracticeWithSensor();
            Run("tap tasto_start");
            Until("[tasto_start] Label: STOP");
            // After 1.5 seconds with no juggle, the session must still be running and nothing
            // counted.
            System.Threading.Thread.Sleep(1500);
            string shown = Run("show");
            Assert.Contains("[tasto_start] Label: STOP", shown);
            Assert.Contains("[juggle_count] Label: 00", shown);
            Assert.Equal(0, App.local_userObj.juggle_last_session);
        }
    }
}
